/*
 * Loads the translation data for one language from the "locale" asset bundle and looks up texts in
 * it. LoadRoutine takes the language saved in PlayerPrefs, or else one derived from the device's
 * system language. SetLanguage switches language at runtime, saves the choice and notifies
 * ILanguageChangedListener components in the "SceneContainer" scene. CurrentLanguageData stays
 * null until LoadRoutine has run, so every lookup member depends on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Shared.Scripts;
using Shared.Scripts.Localize;
using Shared.Scripts.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class LocalisationService<TFontTypeEnum> : AsyncService where TFontTypeEnum : struct, IComparable, IConvertible, IFormattable
{
    [Inject] protected AssetBundleService _assetBundles;
    public LanguageData<TFontTypeEnum> CurrentLanguageData { get; private set; }

    private static readonly string current_language_key = "current_language";
    private static readonly List<NMSystemLanguage> _supportedLanguages = new List<NMSystemLanguage>() {
        NMSystemLanguage.English,
        NMSystemLanguage.German,
        NMSystemLanguage.Italian,
        NMSystemLanguage.French,
        NMSystemLanguage.Russian,
        NMSystemLanguage.Spanish,            
        NMSystemLanguage.Japanese,
        NMSystemLanguage.SimplifiedChinese
    };

    private NLogger logger => _logger = _logger != null ? _logger : NLogManager.Instance.GetLogger(this);
    private NLogger _logger;

    protected override IEnumerator LoadRoutine()
    {
        // The stored int is cast straight back to the enum, with no check against the supported
        // list.
        int lang = PlayerPrefs.GetInt(current_language_key, (int)GetDefaultLanguage());
        // No listeners are notified during loading; only SetLanguage broadcasts.
        SetLanguageInternal((NMSystemLanguage)lang, false);

        yield return null;
    }

    private NMSystemLanguage GetDefaultLanguage()
    {
        switch(Application.systemLanguage) {
            case SystemLanguage.German: return NMSystemLanguage.German;
            case SystemLanguage.Italian: return NMSystemLanguage.Italian;
            case SystemLanguage.French: return NMSystemLanguage.French;
            case SystemLanguage.Russian: return NMSystemLanguage.Russian;
            case SystemLanguage.Spanish: return NMSystemLanguage.Spanish;
            case SystemLanguage.Japanese: return NMSystemLanguage.Japanese;
            // All three Chinese variants fall through to Simplified Chinese.
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese: return NMSystemLanguage.SimplifiedChinese;
            default: return NMSystemLanguage.English;
        }
    }

    public bool TermExists(string key)
    {
        return CurrentLanguageData.m_dictionary.ContainsKey(key);
    }

    public string GetKey(int idx)
    {
        var items = CurrentLanguageData.m_langItems.m_items;
        // Only the upper bound is checked; an index at or past the end returns null.
        if(idx < items.Count) {
            return items[idx].m_text;
        }
        return null;
    }
    public string GetText(string key)
    {
        string translation = CurrentLanguageData.GetTerm(key);
        // Literal backslash-n sequences become real line breaks. A missing term comes back as the
        // key in asterisks, for example "*Foo*" for key Foo.
        translation = translation?.Replace("\\n", "\n") ?? ("*" + key + "*");
        if (LoveLetterGlobalSettings.EnableLocalisationStringTestBrackets)
        {
            // Test brackets wrap every result, including missing-key markers.
            translation = "[" + translation + "]";
        }

        return translation;
    }
    /// <summary>
    /// Each parameter token is replaced everywhere in the text, in array order, after brackets are
    /// added. Null values return the plain text.
    /// </summary>
    public string GetText(string key, params LocaleParam[] values)
    {
        var rawText = GetText(key);

        var result = rawText;
        if (values != null)
        {
            StringBuilder sb = new StringBuilder(rawText);

            for (int i = 0; i < values.Length; i++)
            {
                LocaleParam localeParam = values[i];
                sb.Replace(localeParam.ParamToken, localeParam.Value.ToString());
            }
            result = sb.ToString();
        }

        return result;
    }

    private void SetLanguageInternal(NMSystemLanguage language, bool broadcast)
    {
        logger.Info("Setting language: " + language);

        PlayerPrefs.SetInt(current_language_key, (int) language);
        PlayerPrefs.Save();

        // The prefab name is the language's ISO code followed by "LangPrefab".
        var assetName = language.IsoCode() + "LangPrefab";
        var prefab = _assetBundles.LoadAsset<GameObject>("locale", assetName);
        CurrentLanguageData = prefab.GetComponent<LanguageData<TFontTypeEnum>>();
        CurrentLanguageData.Init(false);

        if(broadcast) {
            GameObject[] rootObjects = SceneManager.GetSceneByName("SceneContainer").GetRootGameObjects();
            foreach(GameObject rootObject in rootObjects) {
                // The true argument includes inactive objects, so disabled listeners are also
                // notified.
                ILanguageChangedListener[] listeners = rootObject.GetComponentsInChildren<ILanguageChangedListener>(true);
                foreach(ILanguageChangedListener listener in listeners) {
                    listener.OnLanguageChanged();
                }
            }
        }
    }
    public void SetLanguage(NMSystemLanguage language)
    {
        SetLanguageInternal(language, true);
    }
    public NMSystemLanguage CurrentLanguage => CurrentLanguageData.m_language;
    public static List<NMSystemLanguage> GetSupportedLanguages()
    {
        // Returns the shared static list itself, so changes a caller makes affect every later
        // caller.
        return _supportedLanguages;
    }
}
