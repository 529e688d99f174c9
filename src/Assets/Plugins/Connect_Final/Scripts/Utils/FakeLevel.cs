/// <summary>
/// Returns a fixed 10x10 Level holding four hand-drawn lines, ids 65 to 68, starting at (1,1),
/// (2,1), (3,1) and (4,1) and each running Down. The third line then turns Right, and the fourth
/// turns Right and then Up. Each turn starts on the previous segment's end, so corner points are
/// shared.
/// </summary>
public class FakeLevel
{
    public static Level Generate()
    {
        Level level = new Level(10, 10);

        Line line1 = new Line(65, new Point(1, 1));
        line1.AddNewLine(new Direction(EHorizontalDirection.None, EVerticalDirection.Down), 10, "test");

        Line line2 = new Line(66, new Point(2, 1));
        line2.AddNewLine(new Direction(EHorizontalDirection.None, EVerticalDirection.Down), 10);

        Line line3 = new Line(67, new Point(3, 1));
        line3.AddNewLine(new Direction(EHorizontalDirection.None, EVerticalDirection.Down), 10);
        line3.AddNewLine(new Direction(EHorizontalDirection.Right, EVerticalDirection.None), 8);

        Line line4 = new Line(68, new Point(4, 1));
        line4.AddNewLine(new Direction(EHorizontalDirection.None, EVerticalDirection.Down), 9);
        line4.AddNewLine(new Direction(EHorizontalDirection.Right, EVerticalDirection.None), 7);
        line4.AddNewLine(new Direction(EHorizontalDirection.None, EVerticalDirection.Up), 9);

        level.AddLines(line1);
        level.AddLines(line2);
        level.AddLines(line3);
        level.AddLines(line4);

        return level;
    }

}
