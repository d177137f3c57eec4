// Stand-in for the Bugsnag Unity notifier (native crash reporting SDK): keeps its settings and
// breadcrumbs and sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class Bugsnag : MonoBehaviour
{
    public enum LogSeverity { Info, Warning, Error, Exception }

    public static LogSeverity NotifyLevel = LogSeverity.Exception;
    public static string ReleaseStage = "production";
    public static string ApiKey { get; private set; }
    public static string UserId { get; private set; }
    public static string UserName { get; private set; }
    public static string UserEmail { get; private set; }
    public static readonly List<string> Breadcrumbs = new List<string>();

    /// <summary>Attaches the notifier to a host object that stays for the whole run.</summary>
    public static void createBugsnagInstance(GameObject go, string apiKey)
    {
        ApiKey = apiKey;
        if (go.GetComponent<Bugsnag>() == null) go.AddComponent<Bugsnag>();
    }

    public static void SetUser(string id, string name, string email)
    {
        UserId = id;
        UserName = name;
        UserEmail = email;
    }

    /// <summary>Keeps the latest 25 breadcrumbs, as the notifier does.</summary>
    public static void LeaveBreadcrumb(string message)
    {
        Breadcrumbs.Add(message);
        if (Breadcrumbs.Count > 25) Breadcrumbs.RemoveAt(0);
    }
}
