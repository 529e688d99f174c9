using System.Collections;
using System.Collections.Generic;
using Xunit;

public class LevelGeneratorTests
{
	[Theory]
	[InlineData(5, 4, 1.5, 1)]
	[InlineData(7, 6, 1.5, 11)]
	[InlineData(9, 9, 1.5, 23)]
	[InlineData(5, 10, 0.5, 1)]
	public void GeneratedLevelCoversTheBoardWithConnectedLinesThatNeverShareAPoint(int size, int lines, double deviation, int seed)
	{
		IEnumerator run = CreateLevel.Generate(size, lines, deviation, seed);
		int steps = 0;
		while (run.MoveNext()) Assert.True(++steps < 100000, "generator did not finish");

		Level level = CreateLevel.level;
		Assert.NotNull(level);
		HashSet<Point> used = new HashSet<Point>();
		foreach (Line line in level.AllLines)
		{
			List<Point> points = new List<Point> { line.StartingPoint };
			foreach (LineSegment segment in line.AllLineSegments)
				foreach (Point p in segment.AllPoints)
					if (p != points[points.Count - 1]) points.Add(p);
			Assert.True(points.Count >= 2);
			for (int i = 0; i < points.Count; i++)
			{
				Assert.False(level.IsOutOfBounds(points[i]), "point outside the board");
				Assert.True(used.Add(points[i]), "point used twice");
				if (i > 0) Assert.Equal(1, System.Math.Abs(points[i].X - points[i - 1].X) + System.Math.Abs(points[i].Y - points[i - 1].Y));
			}
		}
		Assert.Equal(size * size, used.Count);
		Assert.Empty(level.GetAllFreePoints());
	}
}
