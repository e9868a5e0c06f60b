using System;
using System.Collections.Generic;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
	/// <summary>
	/// An element drawn through a list of vertices (lines, pipes, containers, arrows): the element
	/// starts at X1, Y1 and goes on through the points of Xy. It is drawn translated to X1, Y1, so its
	/// path is built relative to that point; hit testing and the highlight follow the segments.
	/// </summary>
	public abstract class XyComplexElement : Element, IXyComplexElement, IResizableElement
	{
		public List<Xy> Xy { get; set; }

		protected virtual bool IsValid => Xy != null && Xy.Count > 0;

		/// <summary>
		/// The bound comes from X1, Y1 to X2, Y2 as the scheme gives them; elements that take their
		/// corners from the points (Arc) work them out here.
		/// </summary>
		public virtual void Resize()
		{
		}

		/// <summary>
		/// The vertices relative to X1, Y1: with <paramref name="includeX1Y1"/> the path starts at the
		/// element's own point X1, Y1, without it at the first point of Xy.
		/// </summary>
		protected void PrepareRelativePath(SKPath path, bool includeX1Y1 = true)
		{
			var points = GetRelativePoints(includeX1Y1);
			if (points.Count == 0)
				return;

			path.MoveTo(points[0]);
			for (var i = 1; i < points.Count; i++)
				path.LineTo(points[i]);
		}

		/// <summary>
		/// The last segment relative to X1, Y1: from the last but one vertex (X1, Y1 itself when Xy
		/// holds one point) to the last one.
		/// </summary>
		protected (float x1, float y1, float x2, float y2) GetLastLineRelativeCoords()
		{
			var points = GetRelativePoints(true);
			var last = points[points.Count - 1];
			var previous = points.Count > 1 ? points[points.Count - 2] : last;
			return (previous.X, previous.Y, last.X, last.Y);
		}

		/// <summary>
		/// A point hits the element within BoundMargin of one of its segments.
		/// </summary>
		public override bool ContainsPoint(float x, float y)
		{
			if (!IsValid)
				return false;

			var points = GetRelativePoints(true);
			var px = x - X1;
			var py = y - Y1;
			if (points.Count == 1)
				return DistanceToSegment(px, py, points[0], points[0]) <= BoundMargin;

			for (var i = 1; i < points.Count; i++)
				if (DistanceToSegment(px, py, points[i - 1], points[i]) <= BoundMargin)
					return true;

			return false;
		}

		/// <summary>
		/// The highlight follows the segments (3 units wide) instead of framing the bound.
		/// </summary>
		protected override void PaintHighlight(SKCanvas canvas, SKColor color)
		{
			if (!IsValid)
				return;

			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.IsStroke = true;
			paint.Color = color;
			paint.StrokeWidth = 3;
			PrepareRelativePath(path);
			path.Offset(X1, Y1);
			canvas.DrawPath(path, paint);
		}

		private List<SKPoint> GetRelativePoints(bool includeX1Y1)
		{
			var points = new List<SKPoint>();
			if (includeX1Y1)
				points.Add(new SKPoint(0, 0));
			if (Xy != null)
				foreach (var xy in Xy)
					points.Add(new SKPoint(xy.X - X1, xy.Y - Y1));
			return points;
		}

		private static float DistanceToSegment(float x, float y, SKPoint a, SKPoint b)
		{
			var dx = b.X - a.X;
			var dy = b.Y - a.Y;
			var lengthSquared = dx * dx + dy * dy;
			var t = lengthSquared == 0 ? 0 : Math.Clamp(((x - a.X) * dx + (y - a.Y) * dy) / lengthSquared, 0, 1);
			var cx = a.X + t * dx;
			var cy = a.Y + t * dy;
			return MathF.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
		}
	}
}
