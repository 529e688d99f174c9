/*
 * Holds the lines of a Width by Height board whose cells run from 1 up to each size, and tells
 * which line owns a cell. The point-to-line map is built lazily from every line's points and
 * dropped whenever a line is added or UpdateAllPointsForLine is called. A Line extended after
 * being added changes without the Level noticing, so callers must call UpdateAllPointsForLine
 * then. Id 0 means free, so line ids must be nonzero.
 */
using System.Collections.Generic;


public class Level  
{
    #region Variables

    private Dictionary<Point, int> allPoints;

    #endregion
    
    #region Properties

    public int Width { get; private set; }

    public int Height { get; private set; }

    public List<Line> AllLines { get; private set; }

    #endregion

    public Level(int sizeX, int sizeY)
    {
        Width = sizeX;
        Height = sizeY;

        AllLines = new List<Line>();
    }

    public void AddLines(Line lines)
    {
        AllLines.Add(lines);
        allPoints = null; 
    }

    public Line GetLineById(int lineId)
    {
        foreach (var line in AllLines)
        {
            if (line.LineId == lineId)
            {
                return line;
            }
        }
        return null;
    }

    public Dictionary<Point, int> AllPoints
    {
        get
        {
            if (allPoints != null)
            {
                return allPoints;
            }
            allPoints = new Dictionary<Point, int>();
            AllLines.ForEach(l =>
                                {
                                    l.AllPoints.ForEach(p =>
                                                            {
                                                                // Dictionary.Add throws on a repeated key, so no
                                                                // cell may belong to two lines when the map is
                                                                // built.
                                                                allPoints.Add(p, l.LineId);
                                                            });
                                });
            return allPoints;
        }
    }

    public void UpdateAllPointsForLine()
    {
        allPoints = null;
    }

    public List<Point> GetAllFreePoints()
    {
        List<Point> allFreePoints = new List<Point>();
        // Scans every cell, 1-based and inclusive; a 3x3 board holding one 4-point line returns 5
        // points.
        for (int i = 1; i <= Width; i++)
        {
            for (int j = 1; j <= Height; j++)
            {
                if (this[i, j] == 0)
                {
                    allFreePoints.Add(new Point(i, j));
                }
            }
        }
        return allFreePoints;
    }

    #region Indexer

    public int this[Point point]
    {
        get
        {
            if (AllPoints.ContainsKey(point))
            {
                return AllPoints[point];
            }
            // Cells owned by no line, including cells outside the board, read as 0.
            return 0;
        }
    }

    public int this[int x, int y]
    {
        get
        {
            Point point = new Point(x, y);
            return this[point];
        }
    }

    #endregion

    #region Interface

    public IEnumerable<LineSegment> GetDebug()
    {
        foreach (var lines in AllLines)
        {
            foreach (var line in lines.GetDebug())
            {
                yield return line;
            }
        }
    }

    public bool IsOutOfBounds(Point point)
    {
        return IsOutOfBounds(point.X, point.Y);
    }

    public bool IsOutOfBounds(int x, int y)
    {
        // Valid cells are 1..Width by 1..Height, so 0 counts as outside.
        if (x < 1) { return true; }
        if (y > Height) { return true; }
        if (y < 1) { return true; }
        if (x > Width) { return true; }
        
        return false;
    }

    #endregion
}
