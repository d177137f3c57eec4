/*
 * Exposes build metadata read once from a JSON manifest in Resources, falling back to
 * CreateDefault when the asset is missing or deserializes to null. Data caches the manifest in a
 * static field on first access, and the derived values read through it: Patch parses buildNumber,
 * GameVersion and VersionCode build on Patch, Branch and IsPublic test for the "release" branch,
 * and GetEnvironment classifies scmBranch by substring. Platform values come from the global
 * settings, not the manifest.
 */
using System;
using BestHTTP.Extensions;
using Newtonsoft.Json;
using Shared.Scripts.Settings;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;
using DG.Tweening;
using TMPro;

public class BuildVersion : MonoBehaviour
{
    [Serializable]
    public class Manifest
    {
        public string scmCommitId;
        public string scmBranch;
        public string buildNumber;
        public string buildStartTime;
        public string projectId;
        public string bundleId;
        public string unityVersion;
        public string xcodeVersion;
        public string cloudBuildTargetName;
    }

    public enum Environment
    {
        Dev,
        Staging,
        Production,
        /// <summary>
        /// A build made on a developer's machine (the default manifest's branch is "local").
        /// GetEnvironmentFromBranch does not return it; see its summary.
        /// </summary>
        Local
    }

    public const int Major = 0;
    public const int Minor = 0;

    /// <summary>
    /// buildNumber goes through the ToInt32 extension with 0 passed as its default; "42" gives 42.
    /// </summary>
    public static int Patch => Data.buildNumber.ToInt32(0);

    private static string _gameVersion;
    public static string GameVersion
    {
        get
        {
            // Built once and cached, so for Patch 42 it stays "0.0.42" for the whole run.
            if(_gameVersion == null)
                _gameVersion = MakeGameVersionFromPatch(Patch);
            return _gameVersion;
        }
    }

    /// <summary>
    /// Ten times the patch, so build 42 gives 420.
    /// </summary>
    public static int VersionCode => Patch * 10;

    public static string MakeGameVersionFromPatch(int patchVersion) => $"{Major}.{Minor}.{patchVersion}";
    
    public static string Platform => CalmeFenGlobalSettings.platformInfo.GetPlatform().ToString();
    public static PlatformInfo PlatformInfo => CalmeFenGlobalSettings.platformInfo;

    public static string Branch
    {
        get
        {
            var branch = Data.scmBranch;
            // Release builds report an empty branch; any other value, including null, passes
            // through unchanged.
            return branch == "release" ? string.Empty : branch;
        }
    }

    public static bool IsPublic => Data.scmBranch == "release";

    public static string OnlineVersion = "3";

    public static Environment GetEnvironmentFromBranch(string branch)
    {
        // Null becomes empty and ends as Production. Substrings are tested in order, so
        // "feature/master-ui" is Dev, a name holding both "master" and "staging" is Dev, and
        // "local" or "release" give Production.
        var environmentString = branch?.ToLower() ?? string.Empty;

        if (environmentString.Contains("master"))
        {
            return Environment.Dev;
        }
        if (environmentString.Contains("staging"))
        {
            return Environment.Staging;
        }

        return Environment.Production;
    }

    public static Environment GetEnvironment() => GetEnvironmentFromBranch(Data.scmBranch.ToLower());

    public static Manifest CreateDefault()
    {
        return new Manifest()
        {
            scmCommitId = "1",
            scmBranch = "local",
            buildNumber = "1",
            buildStartTime = "-",
            projectId = Application.productName,
            bundleId = Application.identifier,
            unityVersion = Application.unityVersion,
            xcodeVersion = String.Empty,
            cloudBuildTargetName = "local"
        };
    }
    
    private static Manifest LoadManifest()
    {
        var asset = (TextAsset) Resources.Load("UnityCloudBuildManifest.json");
        if (asset != null)
        {
            var manifest = JsonConvert.DeserializeObject<Manifest>(asset.text);
            // A JSON literal null also deserializes to null and falls through to the default.
            if (manifest != null)
            {
                return manifest;
            }
        }

        return CreateDefault();
    }

    private static Manifest _manifest;

    public static Manifest Data
    {
        get
        {
            // Loaded on first read only; later reads share the same instance.
            if (_manifest == null)
            {
                _manifest = LoadManifest();
            }

            return _manifest;
        }
    }
}
