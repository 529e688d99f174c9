/*
 * Models a grid step as a horizontal and a vertical offset of -1, 0 or 1, with integer codes 0
 * None, 1 Up, 2 Right, 3 Down and 4 Left. The int constructor, ToString, the turns and the hash
 * all go through these codes, while equality compares the two offsets. Two separate Direction
 * objects with the same offsets are therefore equal and hash alike. Turning steps the code and
 * wraps it within 1..4.
 */
using System;

#region EHorizontalDirection

public enum EHorizontalDirection
{
    Left = -1,
    None = 0,
    Right = 1
}

#endregion

#region EVerticalDirection

public enum EVerticalDirection
{
    Down = -1,
    None = 0,
    Up = 1
}

#endregion

public class Direction
{
    public Direction(EHorizontalDirection horizontalDirection, EVerticalDirection verticalDirection)
    {
        HorizontalDirection = horizontalDirection;
        VerticalDirection = verticalDirection;
    }

    public Direction(int directionAsInt)
    {
        switch (directionAsInt)
        {
            case 0:
                HorizontalDirection = EHorizontalDirection.None;
                VerticalDirection = EVerticalDirection.None;
                break;
            case 1:
                HorizontalDirection = EHorizontalDirection.None;
                VerticalDirection = EVerticalDirection.Up;
                break;
            case 2:
                HorizontalDirection = EHorizontalDirection.Right;
                VerticalDirection = EVerticalDirection.None;
                break;
            case 3:
                HorizontalDirection = EHorizontalDirection.None;
                VerticalDirection = EVerticalDirection.Down;
                break;
            case 4:
                HorizontalDirection = EHorizontalDirection.Left;
                VerticalDirection = EVerticalDirection.None;
                break;
            default:
                throw new ArgumentException("directionAsInt must be between 0 and 4");
        }
    }

    public override string ToString()
    {
        switch (GetDirectionAsInt())
        {
            case 0:
                return "None";
            case 1:
                return "Up";
            case 2:
                return "Right";
            case 3:
                return "Down";
            case 4:
                return "Left";
            default:
                throw new ArgumentException("directionAsInt must be between 0 and 4");
        }
    }

    /// <summary>
    /// Gets the opposite direction.
    /// </summary>
    public Direction GetOppositeDirection()
    {
        // Negates both offsets: Up (0,1) becomes Down (0,-1), and None stays None.
        return new Direction((EHorizontalDirection)((int)HorizontalDirection * -1), (EVerticalDirection)((int)VerticalDirection * -1));
    }

    /// <summary>
    /// Left is not tested; every pair that matches none of the checks above returns 4, diagonals
    /// such as Right plus Up included.
    /// </summary>
    public int GetDirectionAsInt()
    {
        if (HorizontalDirection == EHorizontalDirection.None && VerticalDirection == EVerticalDirection.None)
        {
            return 0;
        }

        if (HorizontalDirection == EHorizontalDirection.None && VerticalDirection == EVerticalDirection.Up)
        {
            return 1;
        }

        if (HorizontalDirection == EHorizontalDirection.Right && VerticalDirection == EVerticalDirection.None)
        {
            return 2;
        }

        if (HorizontalDirection == EHorizontalDirection.None && VerticalDirection == EVerticalDirection.Down)
        {
            return 3;
        }

        return 4;
    }

    public Direction GetTurnClockwise()
    {
        int dirAsInt = GetDirectionAsInt();
        dirAsInt += 1;

        // Steps 1→2→3→4, and 4 wraps through 5 and 0 to 1; None (0) also becomes Up.
        dirAsInt = dirAsInt % 5;
        if (dirAsInt == 0)
        {
            dirAsInt = 1;
        }

        return new Direction(dirAsInt);
    }

    public Direction GetTurnCounterClockwise()
    {
        int dirAsInt = GetDirectionAsInt();
        dirAsInt -= 1;

        // Up (1) wraps to 4, and None (0) goes to -1 and also becomes 4.
        if (dirAsInt <= 0)
        {
            dirAsInt = 4;
        }


        return new Direction(dirAsInt);
    }

    #region Properties

    public EHorizontalDirection HorizontalDirection { get; set; }

    public EVerticalDirection VerticalDirection { get; set; }

    #endregion

    /// <summary>
    /// Consistent with ==, since equal offsets always give the same code.
    /// </summary>
    public override int GetHashCode()
    {
        return GetDirectionAsInt();
    }

    #region Overrides

    public override bool Equals(object obj)
    {
        // If parameter is null return false.
        if (obj == null)
        {
            return false;
        }

        // If parameter cannot be cast to Direction return false.
        Direction direction = obj as Direction;
        // The cast to object makes this a reference check; using == on Direction here would call
        // the overloaded operator.
        if ((object)direction == null)
        {
            return false;
        }

        // Return true if the the direction matches:
        return (this == direction);
    }

    #endregion

    #region Static stuff

    /// <summary>
    /// The casts to object in the null checks below keep this operator from calling itself.
    /// </summary>
    public static bool operator ==(Direction a, Direction b)
    {
        // If both are null, or both are same instance, return true.
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        // Return true if the fields match:
        return a.HorizontalDirection == b.HorizontalDirection && a.VerticalDirection == b.VerticalDirection;
    }

    public static bool operator !=(Direction a, Direction b)
    {
        return !(a == b);
    }

    #endregion
}
