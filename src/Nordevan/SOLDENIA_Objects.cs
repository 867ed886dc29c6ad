/*
 * Plain rectangle and point types with public integer fields.
 */
using System;

namespace Nordevan
{
	/// <summary>
	/// Mimics the Drawing.Rectangle object.
	/// </summary>
	public class SOLDENIA_Rect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public SOLDENIA_Rect( int x, int y, int width, int height )
		   {   X = x;   Y = y;   Width = width;   Height = height;   }
		
		/// <summary>
		/// Builds the inclusive rectangle spanning two corners given in any order: (5,2) and (3,7)
		/// give X 3, Y 2, Width 3, Height 6.
		/// </summary>
		public SOLDENIA_Rect( SOLDENIA_Point p1, SOLDENIA_Point p2 )
		{
			X = ( p1.X > p2.X ) ? p2.X : p1.X;
			Y = ( p1.Y > p2.Y ) ? p2.Y : p1.Y;
			Width = Math.Abs( p2.X - p1.X ) + 1;
			Height = Math.Abs( p2.Y - p1.Y ) + 1;
		}
	}

	/// <summary>
	/// Mimics the Drawing.Point object.
	/// </summary>
	public class SOLDENIA_Point
	{
		public int X;
		public int Y;
		
		public SOLDENIA_Point( )
		   {   X = 0;   Y = 0;   }
			
		public SOLDENIA_Point( int x, int y )
		   {   X = x;   Y = y;   }
	}
}
