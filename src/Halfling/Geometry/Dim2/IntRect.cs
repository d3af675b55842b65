/*
 * Models an integer rectangle on a grid as a mutable value type holding a corner (X, Y) and a size
 * (Width, Height), with Top = Y + Height above Bottom = Y. Edge properties are derived from those
 * four fields, and each edge setter moves one edge while keeping the opposite one fixed. The
 * deserializers, FindIntersection, Union and FromEdges rely on this by assigning edges onto a
 * zeroed rectangle. Containment, clamping and intersection are all worked out from the edges, and
 * BoundPoints reduces a point set to four extreme edges and hands them to FromEdges. Two
 * constructors read saved data in several layouts, trying each in turn.
 */
namespace Halfling.Geometry.Dim2
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Halfling.Serialization;
    using Halfling.TreeData;
    
	#region IntRect
	/// <summary>Specifies an integer rectangle with a location and size.</summary>
	/// <remarks>
	/// 	<para>
	/// 		This data structure is used for various things like sizes and dimensions,
	/// 		and due to the limitations of an IComparable implementation only allowing
	/// 		a CompareTo(object) override, it also implements an IEquatable that will
	/// 		not be subject to boxing issues.
	/// 	</para>
	/// </remarks>
    [AutoSerializable]
	public struct IntRect : IComparable, IEquatable<IntRect>, IComparable<IntRect>
    {
        /// <summary>
        /// The rectangle that has a location and size of 0 (represents no area).
        /// </summary>
        public static readonly IntRect Empty = new IntRect();
        /// <summary>
        /// Compares this <see cref="IntRect"/> to an object that must be an <see cref="IntRect"/>.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            // Unboxes obj and defers to the typed CompareTo, so the same X, Y, Width, Height
            // ordering applies. An argument that is not a boxed IntRect makes the cast throw
            // instead of returning a result.
            return CompareTo((IntRect)obj);
        }

        #region IntRect:Fields
        // ------------------------------------------------------------
        // Fields
        /// <summary>The X coordinate of the rectangle.</summary>
        [Serial]public int X;
        /// <summary>The Y coordinate of the rectangle.</summary>
        [Serial]public int Y;
        /// <summary>The Width of the rectangle.</summary>
        [Serial]public int Width;
        /// <summary>The Height of the rectangle.</summary>
        [Serial]public int Height;
        #endregion
        #region IntRect:Initializers
        // ------------------------------------------------------------
        // Initializers
        /// <summary>Constructs a new Rect structure.</summary>
        /// <param name="x">Represents the X position of the rectangle.</param>
        /// <param name="y">Represents the Y position of the rectangle.</param>
        /// <param name="width">Represents the width of the rectangle.</param>
        /// <param name="height">Represents the height of the rectangle.</param>
        public IntRect(int x, int y, int width, int height)
        {
            // Stores the values as given; a negative Width or Height is accepted here and can be
            // normalised later with Regularize.
            X = x; Y = y;
            Width = width;
            Height = height;
        }
        /// <summary>Constructs a new IntRect from a pair of col / rows.</summary>
        /// <param name="point">The position of the col / row point of the <see cref="IntRect"/>.</param>
        /// <param name="size">The col / row size of the <see cref="IntRect"/>.</param>
        public IntRect(ColRow point, ColRow size)
        {
            // Column feeds the horizontal fields and Row the vertical ones, the same mapping that
            // Location and Size use.
            X = point.Column;
            Y = point.Row;
            Width = size.Column;
            Height = size.Row;
        }

        #endregion
        #region IntRect:Serialization
        // ------------------------------------------------------------
        // Serialization
        /// <summary>Deserializes an IntRect from an XML stream.</summary>
        public IntRect(Serializer s, XmlNode node, ProgressTracker progressTracker)
        {
            // Three saved layouts are tried in turn: the four raw fields, then the four edges,
            // then a Location and Size pair. Any exception while reading one layout moves on to
            // the next, so all four names of a layout must read for it to be used.
            try
            {
                X = s.XmlDeserialize<int>(node, "X");
                Y = s.XmlDeserialize<int>(node, "Y");
                Width = s.XmlDeserialize<int>(node, "Width");
                Height = s.XmlDeserialize<int>(node, "Height");
            }
            catch
            {
                // A struct constructor must assign every field before it can call the edge setters
                // below, and those setters compute from the current fields. So everything is
                // reset, including values a partly successful first attempt may have left behind.
                X = 0;
                Y = 0;
                Width = 0;
                Height = 0;
                try
                {
                    // Each edge setter keeps the opposite edge fixed, so from a zeroed rectangle
                    // the four edges land correctly in any order. For example Left 2, Right 7, Top
                    // 9, Bottom 4 gives X 2, Width 5, Y 4, Height 5.
                    Left = s.XmlDeserialize<int>(node, "Left");
                    Right = s.XmlDeserialize<int>(node, "Right");
                    Top = s.XmlDeserialize<int>(node, "Top");
                    Bottom = s.XmlDeserialize<int>(node, "Bottom");
                }
                catch
                {
                    // Location sets X and Y and Size sets Width and Height, so this layout
                    // overwrites every field whatever the edge attempt left behind.
                    try
                    {
                        Location = s.XmlDeserialize<ColRow>(node, "Location");
                        Size = s.XmlDeserialize<ColRow>(node, "Size");
                    }
                    catch
                    {
                        // Reached only when all three layouts fail; the node name is included so
                        // the unreadable element can be found in the saved data.
                        throw new DeserializeException("Unable to deserialize an IntRect from XmlNode \"" + node.Name + "\".");
                    }
                }
            }
        }

        /// <summary>Deserializes an IntRect from a Tree Node.</summary>
        public IntRect(Serializer s, INode node, ProgressTracker progressTracker)
        {
            // Unlike the XML path, the tree path picks a layout by checking which keys the group
            // holds rather than by catching exceptions, so a read error inside the chosen layout
            // is not retried with another layout.
            if (node is Group)
            {
                Group group = node as Group;
                // The raw field layout wins when a group holds keys for more than one layout. Keys
                // are read by name, so their order within the group does not matter.
                if (group.Contains("X") && group.Contains("Y") && group.Contains("Width") && group.Contains("Height"))
                {
                    X = s.TreeDeserialize<int>(group["X"]);
                    Y = s.TreeDeserialize<int>(group["Y"]);
                    Width = s.TreeDeserialize<int>(group["Width"]);
                    Height = s.TreeDeserialize<int>(group["Height"]);
                }
                else if (group.Contains("Left") && group.Contains("Right") && group.Contains("Top") && group.Contains("Bottom"))
                {
                    // Zeroed for the same reason as in the XML constructor: the edge setters read
                    // the current fields, and the struct must be fully assigned before they run.
                    X = 0;
                    Y = 0;
                    Width = 0;
                    Height = 0;
                    Left = s.TreeDeserialize<int>(group["Left"]);
                    Right = s.TreeDeserialize<int>(group["Right"]);
                    Top = s.TreeDeserialize<int>(group["Top"]);
                    Bottom = s.TreeDeserialize<int>(group["Bottom"]);
                }
                else if (group.Contains("Location") && group.Contains("Size"))
                {
                    // Location and Size together assign all four fields, so the zeroing here only
                    // satisfies the struct's definite-assignment rule.
                    X = 0;
                    Y = 0;
                    Width = 0;
                    Height = 0;
                    Location = s.TreeDeserialize<ColRow>(group["Location"]);
                    Size = s.TreeDeserialize<ColRow>(group["Size"]);
                }
                else
                {
                    throw new DeserializeException("Unable to deserialize an IntRect from tree node at path \"" + node.FullPath + "\".");
                }
            }
            else if (node is Halfling.TreeData.List)
            {
                // A list is read by position, with index 0 as X, 1 as Y, 2 as Width and 3 as
                // Height.
                List list = node as List;
                X = s.TreeDeserialize<int>(list[0]);
                Y = s.TreeDeserialize<int>(list[1]);
                Width = s.TreeDeserialize<int>(list[2]);
                Height = s.TreeDeserialize<int>(list[3]);
            }
            else
            {
                throw new DeserializeException("Unable to deserialize an IntRect from tree node at path \"" + node.FullPath + "\".");
            }
        }

        #endregion
        #region IntRect:Properties
        // ------------------------------------------------------------
        // Properties
        /// <summary>Gets the X-coordinate that is the left edge of the <see cref="IntRect"/> rectangle.</summary>
        public int Left { get { return X; } set { Width = Right - value; X = value; } }
        /// <summary>Gets the X-coordinate that is the right edge of the <see cref="IntRect"/> rectangle.</summary>
        public int Right { get { return X + Width; } set { Width = value - X; } }
        /// <summary>Gets the Y-coordinate that is the bottom edge of the <see cref="IntRect"/> rectangle.</summary>
        public int Bottom { get { return Y; } set { Height = Top - value; Y = value; } }
        /// <summary>Gets the Y-coordinate that is the top edge of the <see cref="IntRect"/> rectangle.</summary>
        public int Top { get { return Y + Height; } set { Height = value - Y; } }
        /// <summary>Gets or sets the position of the col / row point of the <see cref="IntRect"/>.</summary>
        public ColRow Location { get { return new ColRow(X, Y); } set { X = value.Column; Y = value.Row; } }
        /// <summary>Gets or sets the col / row size of the <see cref="IntRect"/>.</summary>
        public ColRow Size { get { return new ColRow(Width, Height); } set { Width = value.Column; Height = value.Row; } }
        /// <summary>Gets or sets the col / row center of the <see cref="IntRect"/>.</summary>
        /// <remarks>Setting the center moves the <see cref="Location"/> and keeps the size.</remarks>
        public ColRow Center { get { return new ColRow(X + (Width / 2), Y + (Height / 2)); } set { X = value.Column - (Width / 2); Y = value.Row - (Height / 2); } }
        /// <summary>Area in unit-squares of the <see cref="IntRect"/>.</summary>
        public int Area { get { return Width * Height; } }
        /// <summary>Perimeter in unit-squares of the <see cref="IntRect"/>.</summary>
        public int Perimeter { get { return Width * 2 + Height * 2; } }
        /// <summary>Gets whether the width and height of the <see cref="IntRect"/> are both non-negative.</summary>
        public bool IsRegular { get { return this.Width >= 0 && this.Height >= 0; } }
        /// <summary>Gets the point at the top-left corner of the rectangle.</summary>
        public ColRow TopLeft { get { return new ColRow(Left, Top); } }
        /// <summary>Gets the point at the top-right corner of the rectangle.</summary>
        public ColRow TopRight { get { return new ColRow(Right, Top); } }
        /// <summary>Gets the point at the bottom-left corner of the rectangle.</summary>
        public ColRow BottomLeft { get { return new ColRow(Left, Bottom); } }
        /// <summary>Gets the point at the bottom-right corner of the rectangle.</summary>
        public ColRow BottomRight { get { return new ColRow(Right, Bottom); } }
        #endregion
        #region IntRect:Equality Operators
        // ------------------------------------------------------------
        // Equality Operators
        /// <summary>Returns whether this <see cref="IntRect"/> is equal to an object of unknown type.</summary>
        /// <param name="obj">The object to compare with.</param>
        public override bool Equals(object obj) { if (obj is IntRect) return Equals((IntRect)obj); return false; }
        /// <summary>Returns whether this <see cref="IntRect"/> is equal to another <see cref="IntRect"/>.</summary>
        /// <param name="r">The <see cref="IntRect"/> to compare with.</param>
        public bool Equals(IntRect r) { return X == r.X && Y == r.Y && Width == r.Width && Height == r.Height; }
        /// <summary>Compares an <see cref="IntRect"/> to another <see cref="IntRect"/>.</summary>
        /// <param name="r">The <see cref="IntRect"/> to compare with.</param>
        public int CompareTo(IntRect r)
        {
            // Orders lexicographically: X first, and each later field only breaks a tie in the
            // earlier ones, so (1, 9, 0, 0) sorts before (2, 0, 0, 0). The result is 0 exactly
            // when all four fields match, which agrees with Equals.
            int c;
            if ((c = X.CompareTo(r.X)) != 0) return c;
            if ((c = Y.CompareTo(r.Y)) != 0) return c;
            if ((c = Width.CompareTo(r.Width)) != 0) return c;
            return Height.CompareTo(r.Height);
        }
        /// <summary>Returns the hash-code of this <see cref="IntRect"/> object.</summary>
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode(); }
        #endregion
        #region IntRect:Functions
        // ------------------------------------------------------------
        // Functions
        #region IntRect:Functions:Containment
        /// <summary>Returns whether the <see cref="IntRect"/> contains a <see cref="ColRow"/> point.</summary>
        /// <param name="p">The <see cref="ColRow"/> to check against.</param>
        public bool Contains(ColRow p) { return p.Column >= Left && p.Column < Right && p.Row >= Bottom && p.Row < Top; }
        /// <summary>Returns whether the <see cref="IntRect"/> contains another <see cref="IntRect"/>.</summary>
        /// <param name="r">The <see cref="IntRect"/> to check against.</param>
        public bool Contains(IntRect r) { return r.Left >= Left && r.Right <= Right && r.Bottom >= Bottom && r.Top <= Top; }
        #endregion
        #region IntRect:Functions:Intersection
        /// <summary>Returns whether the <see cref="IntRect"/> <see cref="IntRect"/> intersects another <see cref="IntRect"/>.</summary>
        /// <param name="rect">The <see cref="IntRect"/> to check against.</param>
        public bool IntersectsWith(IntRect rect) { return !(Right < rect.Left || Left > rect.Right || Top < rect.Bottom || Bottom > rect.Top); }
        /// <summary>Returns the intersection of this <see cref="IntRect"/> <see cref="IntRect"/> and another <see cref="IntRect"/> - if it exists - or returns <c>null</c> if there is no valid intersection.</summary>
        /// <param name="rect">The <see cref="IntRect"/> to find an intersection with.</param>
        public IntRect? FindIntersection(IntRect rect)
        {
            // The overlap spans the larger of the two left and bottom edges and the smaller of the
            // two right and top edges. For (0,0,4,4) and (2,1,5,2) that is Left 2, Right 4, Bottom
            // 1, Top 3, so X 2, Width 2, Y 1, Height 2.
            var c = new IntRect() {
                   Left = Left >= rect.Left ? Left : rect.Left,
                  Right = Right <= rect.Right ? Right : rect.Right,
                 Bottom = Bottom >= rect.Bottom ? Bottom : rect.Bottom,
                    Top = Top <= rect.Top ? Top : rect.Top,
            };
            // A reversed edge pair means there is no overlap. Equal edges pass, so rectangles that
            // only touch return a zero-width or zero-height result, matching IntersectsWith, which
            // also counts touching as intersecting.
            if (c.Left > c.Right || c.Bottom > c.Top) return null;
            return c;
        }
        #endregion
        #region IntRect:Functions:Math
        /// <summary>Inflates the dimensions of the <see cref="IntRect"/> by the size 'x' and 'y', as if they were amounts added to the left, right, top and bottom.</summary>
        /// <param name="x">The amount added on both the left and right.</param>
        /// <param name="y">The amount added on both the top and bottom.</param>
        public IntRect Inflate(int x, int y) { return new IntRect(X - x, Y - y, Width + x * 2, Height + y * 2); }
        /// <summary>Inflates the dimensions of the <see cref="IntRect"/> by the size 's', as if they were amounts added to the left, right, top and bottom.</summary>
        /// <param name="s">The dimensions of the inflation.</param>
        public IntRect Inflate(ColRow s) { return Inflate(s.Column, s.Row); }
        /// <summary>Combines the dimensions of the <see cref="IntRect"/> with another <see cref="IntRect"/>, such that it encloses both.</summary>
        /// <param name="rect">The other <see cref="IntRect"/>.</param>
        public IntRect Union(IntRect rect)
        {
            // Takes the outer edges of both rectangles, so the result also covers any gap between
            // disjoint inputs. For (0,0,2,2) and (5,5,1,1) it is (0,0,6,6).
            return new IntRect()
            {
                Left = Left <= rect.Left ? Left : rect.Left,
                Right = Right >= rect.Right ? Right : rect.Right,
                Bottom = Bottom <= rect.Bottom ? Bottom : rect.Bottom,
                Top = Top >= rect.Top ? Top : rect.Top,
            };
        }
        /// <summary>Returns a copy of this <see cref="IntRect"/> whose Width and Height are always >= 0.</summary>
        public IntRect Regularize()
        {
            // IntRect is a value type, so only this copy is changed and the rectangle it was
            // called on keeps its values.
            IntRect rect = this;
            // Right is read before Width is negated, so X moves to the lesser horizontal edge. X
            // 5, Width -3 becomes X 2, Width 3, covering the same span.
            if (rect.Width < 0) { rect.X = rect.Right; rect.Width = -rect.Width; }
            // The same swap vertically: Y takes the old Top, which is the lower of the two values
            // when Height is negative.
            if (rect.Height < 0) { rect.Y = rect.Top; rect.Height = -rect.Height; }
            return rect;
        }
        #endregion
        #region IntRect:Functions:Clamping
        /// <summary>Clamps a point such that its col / row position is constrained inside the <see cref="IntRect"/>.</summary>
        /// <param name="point">The point to constrain into the <see cref="IntRect"/>.</param>
        /// <returns>Returns the new constrained point.</returns>
        public ColRow ClampPoint(ColRow point)
        {
            // Clamps against the half-open bounds used by Contains(ColRow): Left and Bottom are
            // reachable, Right and Top are not, so the highest allowed values are Right - 1 and
            // Top - 1. For (0,0,4,4), the point (7,-2) becomes (3,0). The result lies inside only
            // when Width and Height are positive.
            if (point.Column < Left) point.Column = Left;
            else if (point.Column >= Right) point.Column = Right - 1;
            if (point.Row < Bottom) point.Row = Bottom;
            else if (point.Row >= Top) point.Row = Top - 1;
            return point;
        }
        #endregion
        // ------------------------------------------------------------
        // To-string
        /// <summary>Returns a string representation of this rectangle.</summary>
        public override string ToString() { return "{X=" + X + ",Y=" + Y + ",Width=" + Width + ",Height=" + Height + "}"; }
        #endregion
        #region IntRect:Static
        // ------------------------------------------------------------
        // Static
        // From edges
        /// <summary>Constructs a new <see cref="IntRect"/> from edges.</summary>
        public static IntRect FromEdges(int left, int top, int right, int bottom) { return new IntRect() { Left = left, Bottom = bottom, Right = right, Top = top }; }

        /// <summary>
        /// Returns the bounding box that contains the given points.
        /// </summary>
        /// <param name="points">
        /// The points contained in the retuned rectangle.
        /// </param>
        /// <returns>
        /// The returned rectangle.
        /// </returns>
        public static IntRect BoundPoints(params ColRow[] points)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            // The cast selects the IEnumerable overload. Without it, overload resolution would
            // pick this params overload again and call itself.
            return BoundPoints((IEnumerable<ColRow>)points);
        }

        /// <summary>
        /// Returns the bounding box that contains the given points.
        /// </summary>
        /// <param name="points">
        /// The points contained in the retuned rectangle.
        /// </param>
        /// <returns>
        /// The returned rectangle.
        /// </returns>
        public static IntRect BoundPoints(IEnumerable<ColRow> points)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            // Each edge starts at the opposite extreme so the first point sets all four. For
            // points (1,1), (4,3) and (2,5) the extremes are columns 1 to 4 and rows 1 to 5.
            int left = int.MaxValue;
            int right = int.MinValue;
            int bottom = int.MaxValue;
            int top = int.MinValue;

            // A single pass keeps running minima and maxima per axis, so neither the order of the
            // points nor repeated points changes the result.
            foreach (var point in points) {
                left = Math.Min(point.Column, left);
                right = Math.Max(point.Column, right);
                bottom = Math.Min(point.Row, bottom);
                top = Math.Max(point.Row, top);
            }
            // Right and Top lie one past the outermost points, so the half-open Contains(ColRow)
            // test holds every point: the example gives X 1, Width 4, Y 1, Height 5.
            return FromEdges(left, top + 1, right + 1, bottom);
        }
        #endregion
        /// <summary>Compares the ColRow X,Y coordinates and  Width, Height lengths of 2 <see cref="IntRect"/>s for equality.</summary>
        public static bool operator ==(IntRect a, IntRect b) { return a.Equals(b); }
        /// <summary>Compares the ColRow X,Y coordinates and  Width, Height lengths of 2 <see cref="IntRect"/>s for inequality.</summary>
        public static bool operator !=(IntRect a, IntRect b) { return !a.Equals(b); }
    };
    #endregion
}
