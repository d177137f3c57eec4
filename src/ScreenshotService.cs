/*
 * Sets the game window to a target resolution and, on the Tools_Screenshot button, saves one
 * screenshot per supported language. LoadRoutine picks 1920x1080 at scale 1 on standalone;
 * otherwise it uses the first portrait target at scale 2. Keys 1–3 switch between the targets. The
 * window is sized to the target divided by _scale, and CaptureScreenshot multiplies by _scale
 * again, so saved images match the target size. TakeScreenShot pauses time, cycles the languages
 * while waiting frames for the UI and the file write, then resets the time scale to 1.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Game.Localisation;
using Shared.Scripts;
using Shared.Scripts.Localize;
using Shared.Scripts.UI;
using UnityEngine;
using Zenject;

public class ScreenshotService : AsyncService, ITickable
{
    [Inject]
    private LLLocalisationService _localisation;
    [Inject]
    private CoroutineRunner _runner;
    
    private Vector2Int[] _targetResolutions = new[] {
        new Vector2Int(1242,2208), 
        new Vector2Int(2048,2732), 
        new Vector2Int(1124, 2436)
    };

    
    /// <summary>
    /// Example: target 1242x2208 with scale 2 gives a 621x1104 window, and capturing at superSize 2
    /// saves a 1242x2208 image.
    /// </summary>
    private int _scale = 2;
    
    private readonly string _rootPath = Application.dataPath + "/../Screenshots";
    
    private Vector2Int _currentRes;
    

    protected override IEnumerator LoadRoutine()
    {
        if (CalmeFenGlobalSettings.platformInfo.isStandalone)
        {
            _scale = 1;
            SetResolution(new Vector2Int(1920,1080));
        }
        else
        {
            SetResolution(_targetResolutions[0]);
        }

        yield return null;
    }

    /// <summary>
    /// Set for the whole capture coroutine, so repeated button presses do not start overlapping
    /// language cycles.
    /// </summary>
    private bool screenshotInProgress;
    
    public void Tick()
    {
        if (Input.GetButtonDown("Tools_Screenshot") && !screenshotInProgress)
        {
            _runner.Run(TakeScreenShot());
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha1)) SetResolution(_targetResolutions[0]);
        if (Input.GetKeyDown(KeyCode.Alpha2)) SetResolution(_targetResolutions[1]);
        if (Input.GetKeyDown(KeyCode.Alpha3)) SetResolution(_targetResolutions[2]);
    }

    private void SetResolution(Vector2Int _resolution)
    {
        Debug.Log("== Setting Res: " + _resolution + " ==");
        // Integer division; _currentRes keeps the full target, which names the output folder and
        // file.
        _runner.Run(UIUtils.SetScreenResolution(_resolution.x / _scale, _resolution.y / _scale, FullScreenMode.Windowed));
        _currentRes = _resolution;
    }
    
    private IEnumerator TakeScreenShot()
    {
        Debug.Log("== Capturing Screenshot ==");
        screenshotInProgress = true;
        // Freezes scaled time while languages are switched; the frame waits below still advance
        // because they count frames.
        Time.timeScale = 0;

        //start screenshot
        List<NMSystemLanguage> languages = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages();

        foreach (var supportedLanguage in languages)
        {
            _localisation.SetLanguage(supportedLanguage);
            
            //wait for ui to load the new language
            yield return new WaitForFrames(5);

            // The path is built per language, so each capture goes to its own language folder.
            string filePath = GetFilePath(_rootPath, _currentRes, supportedLanguage);
            ScreenCapture.CaptureScreenshot(filePath, _scale);

            //wait for screenshot to save on disk
            yield return new WaitForFrames(2);
            
            Debug.Log(string.Format("Saved screenshot to: {0}", filePath));
        }
        
        
        Time.timeScale = 1;
        screenshotInProgress = false;
    }


    /// <summary>
    /// Files go to root/language/WxH. The number is the count of files already in that folder plus
    /// one, so a folder holding 3 files yields "... - 4.png", and a new folder yields 1.
    /// </summary>
    private static string GetFilePath(string rootPath, Vector2 screenRes, NMSystemLanguage language)
    {
        string folderPath = string.Format("{0}/{1}/{2}x{3}", rootPath, language, screenRes.x, screenRes.y);
        int version_number = 0;
        
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);
        else
            version_number = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly).Length;
        
        string fileName = string.Format("{0}_{1}_{2}x{3} - {4}.png",
            Application.productName, language, screenRes.x, screenRes.y, version_number + 1);

        return folderPath + "/" + fileName;
    }
}
