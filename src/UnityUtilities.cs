/*
 * Helpers for Unity rectangles and RectTransforms, plus a platform check for saving. GetQuadRect
 * builds a rect centred on a transform from its rotated scale. ScaleRectSides and OffsetRectSides
 * grow or shrink a rect evenly on all sides. The GetCombinedRect overloads all lead into one
 * bounding-box loop.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnityUtilities
{
	public static Rect GetQuadRect(Transform transform, float rotationInDegrees)
	{
		//convert to radians.
		float rotationInRadians = (Mathf.PI / 180) * rotationInDegrees;

		// Create a new vector 2.
		Vector2 v2 = new Vector2(transform.localScale.x, transform.localScale.y);

		// Rotate v2
		float new_v2x = v2.x * Mathf.Cos(rotationInRadians) - v2.y * Mathf.Sin(rotationInRadians);
		// The scale vector is rotated as a point. At 90 degrees, scale (2,1) becomes (-1,2),
		// giving width 1 and height 2.
		float new_v2y = v2.x * Mathf.Sin(rotationInRadians) + v2.y * Mathf.Cos(rotationInRadians);

		float width = Mathf.Abs(new_v2x);
		float height = Mathf.Abs(new_v2y);

		float x = transform.position.x;
		float y = transform.position.y;

		// The rect is centred on the transform's world x and y.
		return new Rect(x - width/2.0f, y - height/2.0f, width, height);
	}

	public static Rect ScaleRectSides(Rect rect, float scale)
	{
		// For example, width 10 and scale 1.5 give a delta of 5, so each side moves out 2.5 and
		// the width becomes 15; a scale below 1 shrinks the rect.
		float xSizeDelta = rect.width * (scale - 1.0f);
		float ySizeDelta = rect.height * (scale - 1.0f);

		rect.xMin -= xSizeDelta * 0.5f;
		rect.xMax += xSizeDelta * 0.5f;
		rect.yMin -= ySizeDelta * 0.5f;
		rect.yMax += ySizeDelta * 0.5f;

		return rect;
	}

	/// <param name="offset">The value to offset the rectangle sides. Positive value increases the side lengths by the offset amount</param>
	public static Rect OffsetRectSides(this Rect rect, float offset)
	{
		// Each side moves by the offset, so width and height change by twice the offset.
		rect.xMin -= offset;
		rect.xMax += offset;
		rect.yMin -= offset;
		rect.yMax += offset;
		return rect;
	}

	public static void SetWidth(this RectTransform transform, float width)
	{
		transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(this RectTransform transform, float height)
	{
		transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	public static Rect GetCombinedRect(List<Rect> rects)
	{
		// The cast selects the IEnumerable overload instead of calling this one again.
		return GetCombinedRect((IEnumerable<Rect>) rects);
	}

	public static Rect GetCombinedRect(params Rect[] rects)
	{
		return GetCombinedRect((IEnumerable<Rect>) rects);
	}

	public static Rect GetCombinedRect(IEnumerable<Rect> rects)
	{
		// With no rects, these starting extremes stay unchanged in the result.
		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float maxX = float.MinValue;
		float maxY = float.MinValue;

		foreach (Rect rect in rects) {
			minX = Mathf.Min(minX, rect.xMin);
			minY = Mathf.Min(minY, rect.yMin);
			maxX = Mathf.Max(maxX, rect.xMax);
			maxY = Mathf.Max(maxY, rect.yMax);
		}

		return new Rect{xMin = minX, yMin = minY, xMax = maxX, yMax = maxY};
	}
	
	public static bool PlatformSupportsSaving()
	{
		// Only Android, iOS and WebGL players report no saving support; any other platform returns
		// true.
		return Application.platform != RuntimePlatform.Android && 
		       Application.platform != RuntimePlatform.IPhonePlayer && 
		       Application.platform != RuntimePlatform.WebGLPlayer;
	}
}
