// Stand-in for the Shapes vector drawing package used with the Unity engine (no rendering): shapes keep their points.
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
	public abstract class ShapeRenderer : MonoBehaviour { }

	public class Polyline : ShapeRenderer
	{
		[SerializeField] List<Vector2> m_Points = new List<Vector2>();
		public void SetPoints(IReadOnlyCollection<Vector2> points) => m_Points = new List<Vector2>(points);
	}

	public class Polygon : ShapeRenderer
	{
		[SerializeField] List<Vector2> m_Points = new List<Vector2>();
		public void SetPoints(IReadOnlyCollection<Vector2> points) => m_Points = new List<Vector2>(points);
	}
}

namespace ShapesRuntime
{
	/// <summary>The sources import this namespace but use none of its members.</summary>
	public static class ShapesRuntimeInfo { }
}
