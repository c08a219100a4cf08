/*
 * A two-integer map coordinate with value equality, so rooms and dictionary keys match by X and Y
 * rather than by reference.
 */
using System;

[Serializable]
public class Grid :IEquatable<Grid>
{
	public int X;
	public int Y;

	public bool Equals(Grid other)
	{
		if (ReferenceEquals(null, other))
			return false;
		if (ReferenceEquals(this, other))
			return true;
		return other.X == this.X && other.Y == this.Y;
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;
		if (ReferenceEquals(this, obj))
			return true;
		if (obj.GetType() != this.GetType())
			return false;
		return Equals((Grid) obj);
	}

	public override int GetHashCode()
	{
		// Different cells can share a hash, e.g. (0,20) and (1,0), and Equals still tells them
		// apart.
		return (20 * X + Y).GetHashCode();
	}
}
