using System.Collections.Generic;


/// <summary>
/// A straight part of a line: its start point, direction and length.
/// </summary>
public class LineSegment
{
    private int length;
    private Point end = Point.Empty;

    private List<Point> allPoints;
    
    #region Constructor

    public LineSegment(Point start, Direction direction, int length, Line owner, string optionalReason = "")
    {
        Start = start;
        Direction = direction;
        Length = length;
        Owner = owner;
        Reason = optionalReason;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the starting point.
    /// </summary>
    public Point Start { get; set; }

    public void UpdateStartPoint(Point newStartingPoint)
    {
        Start = newStartingPoint;
    }

    /// <summary>
    /// Gets the direction.
    /// </summary>
    public Direction Direction { get; private set; }

    public string Reason { get; set; }

    /// <summary>
    /// The Line's owning instance.
    /// </summary>
    public Line Owner { get; private set; }

    /// <summary>
    /// Gets or sets the length.
    /// </summary>
    public int Length
    {
        get { return length; }
        // Dropping the caches makes End and AllPoints follow the new length. Setting Start does
        // not clear them.
        set
        {
            length = value;
            end = Point.Empty;
            allPoints = null;
        }
    }

    /// <summary>
    /// Gets the ending point.
    /// </summary>
    public Point End
    {
        get
        {
            if (end != Point.Empty)
            {
                return end;
            }
            // Length counts both end points, e.g. (2,3) Right with length 4 ends at (5,3).
            return new Point(Start.X + (int)Direction.HorizontalDirection * (Length-1),
                                        Start.Y + (int)Direction.VerticalDirection * (Length-1));
        }
    }

    public List<Point> AllPoints
    {
        get
        {
            if (allPoints != null)
            {
                return allPoints;
            }
            allPoints = new List<Point>();
            Point start = Start;
            allPoints.Add(start);
            // Length must be at least 1 for the walk to reach End.
            while (start != End)
            {
                start.X += (int)Direction.HorizontalDirection;
                start.Y += (int)Direction.VerticalDirection;
                allPoints.Add(start);
            }

            return allPoints;
        }
    }

    #endregion
}
