using System;
using System.Collections.Generic;

namespace Shared.Scripts
{
	/// <summary>
	/// Maps the scene root a caller asks for to the root that is really loaded. An override always
	/// applies; an aspect override applies only while the screen has the given layout.
	/// </summary>
	public class SceneProvider
	{
		private readonly Dictionary<Type, Type> _overrides = new Dictionary<Type, Type>();
		private readonly Dictionary<Type, KeyValuePair<ScreenInfo.LayoutOrientation, Type>> _aspectOverrides =
			new Dictionary<Type, KeyValuePair<ScreenInfo.LayoutOrientation, Type>>();

		public void AddOverride<TBase, TOverride>() where TBase : SceneRoot where TOverride : TBase
		{
			_overrides[typeof(TBase)] = typeof(TOverride);
		}

		public void AddAspectOverride<TBase, TOverride>(ScreenInfo.LayoutOrientation orientation) where TBase : SceneRoot where TOverride : TBase
		{
			_aspectOverrides[typeof(TBase)] = new KeyValuePair<ScreenInfo.LayoutOrientation, Type>(orientation, typeof(TOverride));
		}

		public Type GetSceneType(Type requested)
		{
			Type result;
			if (_overrides.TryGetValue(requested, out result))
			{
				return result;
			}

			KeyValuePair<ScreenInfo.LayoutOrientation, Type> aspect;
			if (_aspectOverrides.TryGetValue(requested, out aspect) && CalmeFenGlobalSettings.screenInfo.orientation == aspect.Key)
			{
				return aspect.Value;
			}

			return requested;
		}
	}
}
