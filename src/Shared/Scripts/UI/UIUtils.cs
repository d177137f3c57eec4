/*
 * Static helpers for Unity UI work: converting pointer and screen sizes into canvas space,
 * building DOTween animations (shake, pulse, spin, punch, size, typed text, counting numbers),
 * bending TextMeshPro glyphs along a curve, spawning particle prefabs and reusing child objects as
 * a pooled list. The helpers that return a tween keep no reference to it, so the caller decides
 * whether to kill, chain or ignore it. SetScreenResolution waits on WaitForFrames and calls
 * DoLayout on ICustomLayoutElement components. The pooled-list pair work as one: InitPooledList
 * hides surplus children and asks GetPooledListEntry for each index, which reuses an existing
 * child or clones a template once the index passes the child count.
 */
using DG.Tweening;
using Game.Localisation;
using Shared.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Zenject;

namespace Shared.Scripts.UI
{
	public static class UIUtils
	{
		/// <summary>
		/// Projects the pointer's screen position onto the plane of the RectTransform through the
		/// camera the pointer entered with, giving a world-space point.
		/// </summary>
		public static Vector3 GetWorldPosFromEvent(this RectTransform transform, PointerEventData eventData)
		{
			Vector3 worldPosition;

			RectTransformUtility.ScreenPointToWorldPointInRectangle(transform, eventData.position, eventData.enterEventCamera, out worldPosition);
			return worldPosition;
		}

		/// <summary>
		/// Compares height-to-width ratios. With a 1080x1920 reference (about 1.78), a 1080x2400
		/// screen gives about 2.22, so the result is true. The canvas argument is not read.
		/// </summary>
		public static bool IsCurrentAspectRatioTaller(Canvas canvas, CanvasScaler canvasScaler)
		{
			Vector2 referenceResolution = canvasScaler.referenceResolution;

			float referenceRatio = referenceResolution.y / referenceResolution.x;
			float currentRatio = (float)Screen.height / (float)Screen.width;
			return currentRatio > referenceRatio;
		}
		
		/// <summary>
		/// Divides screen size by the reference resolution per axis, then by the canvas scale
		/// factor. For example, a 2160x3840 screen with a 1080x1920 reference and scale factor 2
		/// gives (2,2)/2 = (1,1).
		/// </summary>
		public static Vector2 GetScreenRelativeRatio(Canvas canvas, CanvasScaler canvasScaler)
		{
			Vector2 result = Vector2.zero;
			
			float scaleFactor = canvas.scaleFactor;
			Vector2 referenceResolution = canvasScaler.referenceResolution;

			result.x = Screen.width / referenceResolution.x;
			result.y = Screen.height / referenceResolution.y;
			result /= scaleFactor;

			return result;
		}

		/// <summary>
		/// Converts screen pixels to canvas units: 2400 pixels at scale factor 2 gives 1200.
		/// </summary>
		public static float GetScaledScreenHeight(Canvas canvas)
		{
			return Screen.height / canvas.scaleFactor;
		}
		
		public static float GetScaledScreenWidth(Canvas canvas)
		{
			return Screen.width / canvas.scaleFactor;
		}

		// Only works in non-alt tab scenarios
		public static IEnumerator SetScreenResolution(int width, int height, FullScreenMode fullScreenMode = FullScreenMode.MaximizedWindow)
		{
			// The time scale is saved before the resize and written back at the end, so any change
			// to it during these frames does not last.
			var currTimeScale = Time.timeScale;
			Screen.SetResolution(width, height, fullScreenMode);
			// Wait for the resize event to be called
			yield return new WaitForFrames(2);

			// Only the root objects of the scene named SceneContainer are searched. Inactive
			// children are included, so hidden layout elements are laid out again too.
			var rootObjs = UnityEngine.SceneManagement.SceneManager.GetSceneByName("SceneContainer").GetRootGameObjects();
			foreach (var gameObject in rootObjs)
			{
				var customLayouts = gameObject.GetComponentsInChildren<ICustomLayoutElement>(true);
				foreach (var customLayout in customLayouts)
				{
					customLayout.DoLayout();
				}
			}
			// Wait for layout changes to be called
			yield return new WaitForFrames(2);
			Time.timeScale = currTimeScale;
		}

        /// <summary>
        /// Swings back and forth about local z, each step picking a new random size in [min,max]
        /// with the opposite sign of the last target, e.g. +7, -4, +9. The tween itself loops
        /// forever, and loops is only counted in OnStepComplete. With loops 2, three random swings
        /// play, then the end value returns to the start rotation. The step callback is then
        /// replaced, so the next finished step kills the tween. With speedBased, speed is degrees
        /// per second on a linear ease; otherwise it is the step duration.
        /// </summary>
        public static Tweener DOTweenShake(this Transform transform, float minRotation, float maxRotation, float speed, bool speedBased = true, int loops = -1)
        {
	        var startRot = transform.localRotation;
	        int currentLoop = 0;

	        float rotAmount = Random.Range(minRotation, maxRotation);
	        rotAmount = Random.value >= 0.5f ? -rotAmount : rotAmount;
	        var rotTarget = new Vector3(0, 0, rotAmount);
	        var tween = transform.DOLocalRotate(rotTarget, speed).SetLoops(-1);
	    
	        if (speedBased)
	        {
		        tween.SetEase(Ease.Linear).SetSpeedBased();
	        }

	        tween.OnStepComplete(() => {
		        rotAmount = Random.Range(minRotation, maxRotation);
		        rotTarget.z = rotTarget.z < 0 ? rotAmount : -rotAmount;
		        if (loops != -1 && currentLoop >= loops)
		        {
			        tween.ChangeEndValue(startRot.eulerAngles, true);
			        tween.OnStepComplete(()=> {
				        tween.Kill(false);
			        });
		        }
		        else
		        {
			        tween.ChangeEndValue(rotTarget, true);
		        }
		        currentLoop++;
	        });
	        
	        return tween;
        }
        
        /// <summary>
        /// Yoyo loops grow to the uniform scale and back. The default of -1 loops forever, and an
        /// odd count ends at the enlarged scale.
        /// </summary>
        public static Tweener DOTweenPulse(this Transform transform, float scale = 1.1f, int loops = -1, float duration = 0.5f)
        {
	        return transform.DOScale(scale, duration).SetLoops(loops, LoopType.Yoyo);
        }
        
        /// <summary>
        /// Builds one full turn from four world-space rotations to 90, 180, 270 and 360 (or their
        /// negatives), each taking duration/4, so 2 seconds gives 0.5 per step. The delay sits only
        /// on the first step. With randomDirection the sign is chosen with even odds; otherwise the
        /// angles always increase.
        /// </summary>
        public static Sequence DOTweenSpin(this Transform transform, float duration, float delay, bool randomDirection = false, int loops = -1)
        {
	        const int steps = 4;
	        var dir = randomDirection ? Random.Range(0f, 1f) < 0.5f : false;
	        int currentRot = 0;

	        Sequence seq = DOTween.Sequence();
	        for (int x = 0; x < steps; x++)
	        {
		        currentRot = dir ? currentRot - 90 : currentRot + 90;
		        var stepTween = transform.DORotate(new Vector3(0, 0, currentRot), duration / steps);

		        if (x == 0)
		        {
			        stepTween.SetDelay(delay);
		        }
		        
		        seq.Append(stepTween);
	        }

	        seq.SetLoops(loops).Play();
	        return seq;
        }

        /// <summary>
        /// The punch amplitude is the growth from startScale to startScale times the multiplier, so
        /// (1,1,1) with 1.2 gives (0.2,0.2,0.2). The start value is forced to startScale. On
        /// completion, a 0.1 second tween sets the scale back to startScale.
        /// </summary>
        public static Tweener DOTweenPunch(this Transform transform, Vector3 startScale, float duration = 0.4f,
	        float targetScaleMultiplier = 1.2f)
        {
	        var difference = startScale * targetScaleMultiplier - startScale;
	        var tween = ShortcutExtensions.DOPunchScale(transform, difference, duration);
	        return tween.ChangeStartValue(startScale).SetEase(Ease.OutSine).OnComplete(() =>
	        {
		        transform.DOScale(startScale, 0.1f).SetEase(Ease.OutSine);
	        });
        }
        
        public static Tweener DOTweenPunch(this Transform transform, float duration = 0.4f,
	        float targetScaleMultiplier = 1.2f)
        {
	        return DOTweenPunch(transform, Vector3.one, duration, targetScaleMultiplier);
        }

        /// <summary>
        /// Staggers a punch across the array and skips objects that are inactive in the hierarchy.
        /// The delay counts only the active objects, so with initialDelay 0.2 the first three
        /// active items start at 0.2, 0.25 and 0.3, even if hidden items sit between them. No tween
        /// is returned.
        /// </summary>
        public static void TweenPunch(this Transform[] transforms, float initialDelay = 0f, float duration = 0.4f, float targetScaleMultiplier = 1.15f)
        {
	        const float delayPerObject = 0.05f;
	        int visibleCount = 0;
	        
	        for (int i = 0; i < transforms.Length; i++)
	        {
		        if (!transforms[i].gameObject.activeInHierarchy)
		        {
			        continue;
		        }

		        var tween = ShortcutExtensions.DOPunchScale(transforms[i],
			        Vector3.one * (targetScaleMultiplier - 1), duration, 0, 0f);
		        tween.SetDelay(initialDelay + delayPerObject * visibleCount);
		        visibleCount++;
	        }
        }

		/// <summary>
		/// Tweens only the x of sizeDelta. The 0 in the end vector is ignored because of the X axis
		/// constraint. SetTarget lets DOTween kill the tween by its RectTransform.
		/// </summary>
		public static Tweener DOSizeDeltaX(this RectTransform target, float endValue, float duration)
		{
			return DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, new Vector2(endValue, 0), duration)
				.SetOptions(AxisConstraint.X)
				.SetTarget(target);
		}

		public static Tweener DOSizeDeltaY(this RectTransform target, float endValue, float duration)
		{
			return DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, new Vector2(0, endValue), duration)
				.SetOptions(AxisConstraint.Y)
				.SetTarget(target);
		}

        /// <summary>
        /// Takes the text already in the label, clears it and types it back in. charsPerSecond is
        /// used as a speed through SetSpeedBased. The ContentSizeFitter is switched off so the box
        /// keeps its size while the text grows, and it is only switched back on in OnComplete, so a
        /// tween killed before it ends leaves the fitter off.
        /// </summary>
        public static Tweener DOTweenText(this TextMeshProUGUI text, float charsPerSecond, ScrambleMode scrambleMode = ScrambleMode.None)
        {
	        var contentFitter = text.GetComponent<ContentSizeFitter>();
	        if (contentFitter != null)
	        {
		        contentFitter.enabled = false;
	        }

	        var fullText = text.text;
	        text.text = string.Empty;
	        return DOTween.To(() => text.text, x => text.text = x, fullText, charsPerSecond).SetSpeedBased().SetOptions(true, scrambleMode).OnComplete(()=>
	        {
		        if (contentFitter != null)
		        {
			        contentFitter.enabled = true;
		        }
	        });
        }

        /// <summary>
        /// Speed comes from the text length, clamped to 15..40 characters per second. A
        /// 10-character text types at 15/s (about 0.67 s); a 100-character text types at 40/s (2.5
        /// s).
        /// </summary>
        public static Tweener DOTweenText(this TextMeshProUGUI text, ScrambleMode scrambleMode = ScrambleMode.None)
        {
	        return text.DOTweenText(Mathf.Clamp(text.text.Length, 15, 40), scrambleMode);
        }

        /// <summary>
        /// Coroutine that shows values from startVal to target in the label. When a value lasts
        /// longer than a frame, it shows every value and waits 1/digitsPerSecond between them. When
        /// values would change faster than a frame, it waits one frame per update and skips values
        /// instead. The last line always writes the exact target.
        /// </summary>
        public static IEnumerator DOTweenCount(this TextMeshProUGUI text, int startVal, int target, int digitsPerSecond, string prefix = "")
        {
	        text.text = prefix + startVal;
	        int countDelta = target - startVal;
	        int countDeltaAbs = Mathf.Abs(countDelta);
	        float duration = (float)countDeltaAbs / digitsPerSecond;

	        int stepCount = 1;
	        float charInterval = duration / countDeltaAbs;
	        int frameRate = Application.targetFrameRate;
	        // A targetFrameRate of zero or below means no target is set, so the display's refresh
	        // rate is taken as the frame rate.
	        if (frameRate <= 0)
	        {
		        frameRate = Screen.currentResolution.refreshRate;
	        }
	        float targetFrameDelta = 1f / frameRate;

			// Example: 0 to 300 at 600 per second lasts 0.5 s with 1/600 s per value. At 60 fps,
			// stepCount is ceil((1/60)/(1/600)), about 10, so it shows 0, 10, 20 up to 300, one
			// per frame.
			if (charInterval < targetFrameDelta)
			{
				stepCount = Mathf.CeilToInt(targetFrameDelta / charInterval);
			}

			for (int i = 0; i <= countDeltaAbs; i += stepCount)
			{
				text.text = prefix + (startVal + i * Mathf.Sign(countDelta));
				if (charInterval > targetFrameDelta)
				{
					yield return new WaitForSeconds(charInterval);
				}
				else
				{
					yield return null;
				}
			}
			text.text = prefix + target;
        }

        public static IEnumerator DOTweenCount(this TextMeshProUGUI text, int target, int digitsPerSecond, string prefix = "")
        {
	        // Yielding the inner enumerator makes Unity run it to its end before this coroutine
	        // finishes.
	        yield return text.DOTweenCount(0, target, digitsPerSecond, prefix);
        }

        /// <summary>
        /// Reads the current rect size on the chosen axis and tweens it through
        /// SetSizeWithCurrentAnchors, so the rect's actual size changes while its anchors stay
        /// where they are.
        /// </summary>
        public static Tweener DOSizeWithCurrentAnchors(this RectTransform target, RectTransform.Axis axis, float endValue, float duration)
        {
	        return DOTween.To(() => axis == RectTransform.Axis.Horizontal ? target.rect.size.x : target.rect.size.y, 
		        newValue => target.SetSizeWithCurrentAnchors(axis, newValue), endValue, duration).SetTarget(target);
        }

		/// <summary>
		/// Leaves the tween as it is unless fast mode is on. Otherwise it sets this tween's own
		/// timeScale, not DOTween's global one, to the fast-mode value.
		/// </summary>
		public static Tweener EnableFastMode(this Tweener tween)
		{
			if (!LoveLetterGlobalSettings.FastModeInEffect)
			{
				return tween;
			}
			tween.timeScale = LoveLetterGlobalSettings.FastModeTimeScale;
			return tween;
		}

		public static float CalcScaledDuration(float distanceDelta, float minDuration, float maxDuration, float distanceCap)
		{
			// Maps distance to duration. With a cap of 300, a delta of ±150 gives the midpoint of
			// min and max. Lerp clamps, so any distance at or past the cap gives maxDuration.
			return Mathf.Lerp(minDuration, maxDuration, Mathf.Abs(distanceDelta) / distanceCap);
		}

		/// <summary>
		/// Clones the prefab under parent and places it in world or local space. It activates the
		/// clone so that an inactive prefab still plays, then plays it along with its child
		/// systems. The caller owns the returned instance.
		/// </summary>
		public static ParticleSystem PlayParticle(ParticleSystem prefab, Transform parent, Vector3 position, bool worldSpacePos)
		{
			var particleObj = UnityEngine.Object.Instantiate(prefab, parent);
			if (worldSpacePos)
			{
				particleObj.transform.position = position;
			}
			else
			{
				particleObj.transform.localPosition = position;
			}
			particleObj.gameObject.SetActive(true);
			particleObj.Play(true);
			return particleObj;
		}

		public static ParticleSystem PlayParticle(ParticleSystem prefab, Transform parent)
		{
			return PlayParticle(prefab, parent, Vector3.zero, false);
		}

		/// <summary>
		/// Bends each visible glyph along the curve. Each glyph is shifted so its bottom-centre
		/// baseline point is at the origin, rotated to the curve's slope, raised by the curve
		/// value, then shifted back. x is normalized across the rect width, so the left edge
		/// samples the curve at 0 and the right edge at 1.
		/// </summary>
		public static void CurveText(TextMeshProUGUI textMesh, AnimationCurve animCurve, float curveScale)
		{
			// Clamping holds the end values for glyphs past the rect edges. These settings stay on
			// the caller's curve object.
			animCurve.preWrapMode = WrapMode.ClampForever;
			animCurve.postWrapMode = WrapMode.ClampForever;
			// Regenerating the mesh first means the vertices start from the straight layout, so
			// repeated calls do not bend already-bent glyphs.
			textMesh.ForceMeshUpdate();
			TMP_TextInfo textInfo = textMesh.textInfo;
			int characterCount = textInfo.characterCount;
			if (characterCount == 0)
			{
				return;
			}
			
			float boundsMaxX = textMesh.rectTransform.rect.width / 2;
			float boundsMinX = -boundsMaxX;

			for (int i = 0; i < characterCount; i++)
			{
				if (!textInfo.characterInfo[i].isVisible)
				{
					continue;
				}

				int vertexIndex = textInfo.characterInfo[i].vertexIndex;
				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;
				// Vertices 0 and 2 are opposite corners of the glyph quad, so their average x is
				// the glyph's horizontal centre.
				Vector3 offsetToMidBaseline = new Vector2(
					(vertices[vertexIndex] + vertices[vertexIndex + 2]).x / 2,
					textInfo.characterInfo[i].baseLine);

				vertices[vertexIndex] += -offsetToMidBaseline;
				vertices[vertexIndex + 1] += -offsetToMidBaseline;
				vertices[vertexIndex + 2] += -offsetToMidBaseline;
				vertices[vertexIndex + 3] += -offsetToMidBaseline;
				
				// Example: in a 400-wide rect, a glyph centred at x=100 gives (100+200)/400 =
				// 0.75.
				float xNormalized = (offsetToMidBaseline.x - boundsMinX) / (boundsMaxX - boundsMinX);
				// A second sample 0.0001 further along gives the local slope of the curve.
				float offsetNormalized = xNormalized + (1 / 10000f);

				float curveValue = animCurve.Evaluate(xNormalized) * curveScale;
				float curveValue2 = animCurve.Evaluate(offsetNormalized) * curveScale;
				
				Vector3 horizontal = Vector3.right;
				Vector3 tangent = new Vector3((offsetNormalized * (boundsMaxX - boundsMinX)) + boundsMinX, curveValue2) -
				              new Vector3(offsetToMidBaseline.x, curveValue);
				// Acos returns an unsigned angle from 0 to 180. The sign of the cross product's z
				// tells rising from falling slopes, and a falling slope becomes 360 minus the
				// angle, so the glyph tilts the other way.
				float curveAngle =  Mathf.Acos(Vector3.Dot(horizontal, tangent.normalized)) * Mathf.Rad2Deg;
				var cross = Vector3.Cross(horizontal, tangent);
				float curveAngleForMatrix = cross.z > 0 ? curveAngle : 360 - curveAngle;

				var matrix = Matrix4x4.TRS(new Vector3(0, curveValue, 0), Quaternion.Euler(0, 0, curveAngleForMatrix), Vector3.one);
				vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
				vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
				vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
				vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

				vertices[vertexIndex + 0] += offsetToMidBaseline;
				vertices[vertexIndex + 1] += offsetToMidBaseline;
				vertices[vertexIndex + 2] += offsetToMidBaseline;
				vertices[vertexIndex + 3] += offsetToMidBaseline;
			}

			// Pushes the edited vertex arrays back into the rendered mesh.
			textMesh.UpdateVertexData();
		}

		/// <summary>
		/// Initializes a pooled list by reusing objects in listContent, or optionally constructing new ones with
		/// a specific template or the last child of listContent
		/// </summary>
		/// <param name="listContent">The content for the UI list</param>
		/// <param name="startIdx">Start index of the entry in the list (inclusive)</param>
		/// <param name="num">Number of entries to include after the start index</param>
		/// <param name="specificTemplate">(Optional) A specific object to use as a template for when constructing new objects
		/// (if left out, defaults to the last child of listContent)</param>
		/// <param name="diContainer">(Optional) The DI container to use when intantiating new objects</param>
		/// <param name="initMethod">(Optional) An init method to be called for each element. A 0-indexed version of startIdx is passed as an argument.</param>
		/// <typeparam name="T"></typeparam>
		/// <returns>The pooled list</returns>
		public static T[] InitPooledList<T>(Transform listContent, int startIdx, int num, T specificTemplate = default, DiContainer diContainer = null, Action<T, int> initMethod = null) where T : MonoBehaviour
		{
			// The returned array starts at 0, with entry i holding child startIdx+i. Example: with
			// 5 children, startIdx 1 and num 3, children 1 to 3 are reused, child 4 is hidden and
			// child 0 is left untouched.
			T[] resultList = new T[num];
			
			// Disable any remaining children out of range
			for (int i = startIdx + num; i < listContent.childCount; i++)
			{
				// Surplus children are deactivated rather than destroyed, so a later call with a
				// larger num can reuse them.
				listContent.GetChild(i).gameObject.SetActive(false);
			}
		
			// Initialize the list entries
			for (int i = startIdx; i < startIdx + num; i++)
			{
				// Indices run in increasing order, so the clone for one index exists before the
				// next is requested. A num of 0 creates nothing and returns an empty array.
				var entry = GetPooledListEntry(listContent, i, specificTemplate, diContainer);

				// initMethod receives the position in the returned array, not the child index.
				initMethod?.Invoke(entry, i - startIdx);
				resultList[i - startIdx] = entry;
			}

			return resultList;
		}
		
		/// <summary>
		/// Initializes a pooled list by reusing objects in listContent, or optionally constructing new ones with
		/// a specific template or the last child of listContent
		/// </summary>
		/// <param name="listContent">The content for the UI list</param>
		/// <param name="num">Number of entries to include after the 0th element</param>
		/// <param name="diContainer">(Optional) The DI container to use when intantiating new objects</param>
		/// <param name="initMethod">(Optional) An init method to be called for each element. A 0-indexed version of startIdx is passed as an argument.</param>
		/// <typeparam name="T"></typeparam>
		/// <returns>The pooled list</returns>
		public static T[] InitPooledList<T>(this Transform listContent, int num, DiContainer diContainer = null, Action<T, int> initMethod = null) where T : MonoBehaviour
		{
			// Passing default as the template makes every new entry a clone of the last child.
			return InitPooledList(listContent, 0, num, default, diContainer, initMethod);
		}

		/// <summary>
		/// Returns the T found on child idx (inactive objects included), or on a new clone when idx
		/// is at or past the child count. Either way, the GameObject holding that T is activated.
		/// </summary>
		public static T GetPooledListEntry<T>(Transform listContent, int idx, T specificTemplate, DiContainer diContainer = null) where T : MonoBehaviour
		{
			T result;
			if (idx >= listContent.childCount)
			{
				// Without a template the last child is cloned, so listContent needs at least one
				// child. Entries are requested in index order, so each new one is appended at idx,
				// or after the last child when the first index asked for was past it.
				var template = specificTemplate != null ? specificTemplate.transform : listContent.GetChild(listContent.childCount - 1);
				GameObject entryObj = null;
				if (diContainer == null)
				{
					entryObj = UnityEngine.Object.Instantiate(template, listContent).gameObject;
				}
				else
				{
					// With a container, the clone is made through Zenject, so injection runs on
					// the new object.
					entryObj = diContainer.InstantiatePrefab(template, listContent);
				}
				result = entryObj.GetComponentInChildren<T>(true);
			}
			else
			{
				result = listContent.GetChild(idx).GetComponentInChildren<T>(true);
			}
				
			result.gameObject.SetActive(true);

			return result;
		}

		public static T GetPooledListEntry<T>(this Transform listContent, int idx, DiContainer diContainer = null) where T : MonoBehaviour
		{
			return GetPooledListEntry<T>(listContent, idx, null, diContainer);
		}


		/// <summary>
		/// Moves both anchors to the same point while tweening anchoredPosition, all with one
		/// duration and ease. Only the position tween is returned, so killing it leaves the two
		/// anchor tweens running.
		/// </summary>
		public static Tweener MoveElementByAnchors(this RectTransform transform, Vector2 anchor, Vector2 endPosition, float animTime, Ease ease)
		{
			transform.DOAnchorMin(anchor, animTime).SetEase(ease);
			transform.DOAnchorMax(anchor, animTime).SetEase(ease);
			return transform.DOAnchorPos(endPosition, animTime).SetEase(ease);
		}
	}
}
