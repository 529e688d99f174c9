/*
 * Builds a path as a list of straight segments in start-to-end order and tracks its first and last
 * points. Segments meet at a shared corner: a new segment begins on the previous end, or at the
 * front ends on the old start, and its length counts that shared point. Each added segment also
 * puts its new points into the cached allPoints list, skipping duplicates. GetLength therefore
 * counts distinct cells, and a corner is counted once.
 */
using System.Linq;
using System;
using System.Collections.Generic;


/// <summary>
/// Contains a list of line segments, which in turn contain data about each
/// individual Line segment
/// </summary>
public class Line
{
    #region Variables

    private List<Point> allPoints;

    #endregion

    #region Properties

    public List<LineSegment> AllLineSegments { get; private set; }

    public int LineId { get; private set; }

    /// <summary>
    /// Gets the starting point.
    /// </summary>
    public Point StartingPoint { get; private set; }

    /// <summary>
    /// Gets the ending point.
    /// </summary>
    public Point EndingPoint { get; private set; }

    #endregion

    #region Constructor

    public Line(int lineId, Point startingPoint)
    {
        AllLineSegments = new List<LineSegment>();
        LineId = lineId;

        StartingPoint = startingPoint;
        allPoints = new List<Point>();
    }

    #endregion

    /// <summary>
    /// Grows the line before its start; at least one segment must exist, since First() throws on an
    /// empty list.
    /// </summary>
    public LineSegment AddNewLineSegmentForStart(Direction direction, int length, string optionalReason)
    {
        LineSegment firstSegment = AllLineSegments.First();
        // Going straight back along the first segment's axis extends that segment instead of
        // adding one.
        if (firstSegment.Direction.GetOppositeDirection() == direction)
        {
            // The shared start point is already on the line, so one is dropped: a first segment
            // Right from (3,1) of length 2, extended Left by 3, gets start (1,1) and length 4,
            // covering (1,1) to (4,1).
            length--;

            if (!string.IsNullOrEmpty(optionalReason))
            {
                if (firstSegment.Reason != string.Empty)
                {
                    firstSegment.Reason = firstSegment.Reason + " - " + optionalReason;
                }
                else
                {
                    firstSegment.Reason = optionalReason;
                }
            }
            firstSegment.UpdateStartPoint(new Point(firstSegment.Start.X + (int)direction.HorizontalDirection * length,
                                       firstSegment.Start.Y + (int)direction.VerticalDirection * length));
            StartingPoint = firstSegment.Start;
            // Setting Length also clears the segment's cached end and points; it has to follow
            // UpdateStartPoint, because changing Start alone leaves the old points cached.
            firstSegment.Length += length;
            foreach (var point in firstSegment.AllPoints)
            {
                if (!allPoints.Contains(point))
                {
                    allPoints.Add(point);
                }
            }
          

            return firstSegment;
        }
        Point lastEndPoint = Point.Empty;
        lastEndPoint = firstSegment.Start;

        // The new segment runs toward the old start, so segments stay in start-to-end order:
        // extending Up by 2 from a start at (3,1) gives a segment from (3,2) going Down with
        // length 2.
        Point startingPoint = new Point(lastEndPoint.X + (int)direction.HorizontalDirection * (length - 1),
                                        lastEndPoint.Y + (int)direction.VerticalDirection * (length - 1));
        LineSegment newLineSegment = new LineSegment(startingPoint, direction.GetOppositeDirection(), length, this, optionalReason);
       
        AllLineSegments.Insert(0, newLineSegment);
        foreach (var point in newLineSegment.AllPoints)
        {
            if (!allPoints.Contains(point))
            {
                allPoints.Add(point);
            }
        }
        StartingPoint = startingPoint;
        return newLineSegment;
    }
    
    /// <summary>
    /// Adds the new line segment.
    /// </summary>
    /// <param name="direction">The direction.</param>
    /// <param name="length">The length.</param>
    /// <param name="optionalReason">The optional reason.</param>
    public LineSegment AddNewLine(Direction direction, int length, string optionalReason = "")
    {
        if (AllLineSegments.Count() > 0 && AllLineSegments.Last().Direction == direction)
        {
            // Same direction as the last segment, so that segment is extended, one short because
            // the given length includes the shared end point. A segment Right from (1,1) of length
            // 3 ends at (3,1); adding Right 2 makes it length 4, ending at (4,1).
            AllLineSegments.Last().Length += length-1;
            var lastSegment = AllLineSegments.Last();
            EndingPoint = lastSegment.End;

            if (!string.IsNullOrEmpty(optionalReason))
            {
                if (lastSegment.Reason != string.Empty)
                {
                    lastSegment.Reason = lastSegment.Reason + " - " + optionalReason;
                }
                else
                {
                    lastSegment.Reason = optionalReason;
                }
            }

            foreach (var point in lastSegment.AllPoints)
            {
                if (!allPoints.Contains(point))
                {
                    allPoints.Add(point);
                }
            }
            return AllLineSegments.Last();
        }
        Point lastEndPoint = Point.Empty;
        if (AllLineSegments.Count == 0)
        {
            lastEndPoint = StartingPoint;
        }
        else
        {
            lastEndPoint = AllLineSegments.Last().End;
        }

        // A new direction starts on the previous end, so the corner is shared: from (1,1), Right 3
        // then Up 2 covers (1,1), (2,1), (3,1) and (3,2).
        LineSegment newLineSegment = new LineSegment(lastEndPoint, direction, length, this, optionalReason);
        AllLineSegments.Add(newLineSegment);
        foreach (var point in newLineSegment.AllPoints)
        {
            if (!allPoints.Contains(point))
            {
                allPoints.Add(point);
            }
        }
        EndingPoint = newLineSegment.End;
        return newLineSegment;
    }



    #region Properties

    public List<Point> AllPoints
    {
        get
        {
            if (allPoints != null)
            {
                return allPoints;
            }
            // With no cached list, points are rebuilt from the segments and deduplicated through a
            // dictionary; the result is not stored.
            Dictionary<Point, bool> points = new Dictionary<Point, bool>();
            foreach (var segment in AllLineSegments)
            {
                foreach (var point in segment.AllPoints)
                {
                    if (!points.ContainsKey(point))
                    {
                        points.Add(point, true);
                    }
                }
            }
            return points.Keys.ToList();
        }
    }

    #endregion
    #region Interface

    public IEnumerable<LineSegment> GetDebug()
    {
        foreach (var line in AllLineSegments)
        {
            yield return line;
        }
    }

    public int GetLength()
    {
        // Counts distinct cells, not the sum of segment lengths: the Right 3 then Up 2 example
        // gives 4, not 5.
        return AllPoints.Count();
    }

    #endregion

}
