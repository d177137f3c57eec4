/*
 * Sends ordinary Unity log messages with an appended CPAPI command line that tags them with a
 * filter or watch name; Clear does nothing.
 */
#define ConsoleProEnabled

using UnityEngine;


public static class ConsoleProDebug
{
	public static void LogToFilter( string inLog, string inFilterName )
	{
		UnityEngine.Debug.Log(inLog+"\nCPAPI:{\"cmd\":\"Filter\" \"name\":\""+ inFilterName + "\"}");
	}
	public static void Watch( string inName, string inValue )
	{
		UnityEngine.Debug.Log(inName+" : "+inValue+"\nCPAPI:{\"cmd\":\"Watch\" \"name\":\""+ inName + "\"}");
	}
	public static void Clear()
	{
	}
}
