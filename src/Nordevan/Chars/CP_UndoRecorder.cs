/*
 * Keeps a bounded history of whole-project snapshots for undo and redo. Add records the project's
 * current Chars, Tiles and Map. Undo and Redo copy a stored snapshot back into the project, and
 * SaveSelectors and LoadSelectors carry the selection indexes and points across that swap, because
 * snapshots do not hold them. Posi counts the snapshots up to the current state and Peak marks how
 * far Redo can reach, so the starting state must be added before any edit can be undone.
 */
using System;

namespace Nordevan.Chars
{
	public class CP_UndoRecorder
	{
		/// <summary>
		/// At most ARRAYSZ - 1 (101) snapshots survive. The last slot holds the newest one only
		/// until Add shifts the array.
		/// </summary>
		private const int ARRAYSZ = 102;

		private CP_UndoSnapshot[] Snapshots;
		/// <summary>
		/// Number of snapshots up to and including the current state, which sits at Posi - 1.
		/// </summary>
		private int Posi;
		/// <summary>
		/// Posi after the latest Add; slots from Posi to Peak - 1 are the states Redo can reach.
		/// </summary>
		private int Peak;
		private CP_Project Proj;

		private int CharsCs, CharsCa, CharsCb;
		private int TilesCs, TilesCa, TilesCb;

		private int MapAx, MapAy, MapBx, MapBy;
		private int TileAx, TileAy, TileBx, TileBy;

		public bool ProjectChangedSinceLastSave;

		public CP_UndoRecorder(CP_Project project)
		{
			this.Proj = project;
			this.Snapshots = new CP_UndoSnapshot[CP_UndoRecorder.ARRAYSZ];
			for (int i = 0; i < CP_UndoRecorder.ARRAYSZ; i++)
			{
				this.Snapshots[i] = null;
			}
			this.Posi = this.Peak = 0;
			this.ProjectChangedSinceLastSave = false;
		}

		/// <summary>
		/// Discards all history but leaves ProjectChangedSinceLastSave as it is.
		/// </summary>
		public void Empty()
		{
			for (int i = 0; i < CP_UndoRecorder.ARRAYSZ; i++)
			{
				if (this.Snapshots[i] != null)
				{
					this.Snapshots[i] = null;
				}
			}
			this.Posi = this.Peak = 0;
		}

		public void Add()
		{
			// Add new snapshot, at current positionate.
			this.Snapshots[this.Posi] = new CP_UndoSnapshot(this.Proj);
			this.Posi++;

			// When slot 101 is filled, every entry shifts down one, dropping the oldest, and Posi
			// returns to 101.
			if (this.Posi > (CP_UndoRecorder.ARRAYSZ - 1))
			{
				for (int i = 0; i < (CP_UndoRecorder.ARRAYSZ - 1); i++)
				{
					this.Snapshots[i] = this.Snapshots[i + 1];
				}
				this.Snapshots[CP_UndoRecorder.ARRAYSZ - 1] = null;
				this.Posi = CP_UndoRecorder.ARRAYSZ - 1;
			}
			// Recording a new state ends the redo range, because Peak drops to the new Posi.
			this.Peak = this.Posi;
			this.ProjectChangedSinceLastSave = true;
		}

		/// <summary>
		/// Neither Undo nor Redo changes ProjectChangedSinceLastSave.
		/// </summary>
		public bool Undo()
		{
			// Posi - 1 is the current state, so undoing needs an earlier one at Posi - 2. After
			// three Adds, Posi is 3 and slot 1 is restored.
			if (!this.CanUndo())
				return false;

			// Always record selectors momentarily, since they are never in snapshots.
			this.SaveSelectors();

			// Action Undo...
			if (this.Snapshots[this.Posi - 2].Chars != null)
			{
				// A copy is restored so that later edits to the project leave the stored snapshot
				// intact for Redo.
				this.Proj.Chars = this.Snapshots[this.Posi - 2].Chars.Copy();
			}
			else
			{
				this.Proj.Chars = null;
			}

			if (this.Snapshots[this.Posi - 2].Tiles != null)
			{
				this.Proj.Tiles = this.Snapshots[this.Posi - 2].Tiles.Copy();
			}
			else
			{
				this.Proj.Tiles = null;
			}

			if (this.Snapshots[this.Posi - 2].Map != null)
			{
				this.Proj.Map = this.Snapshots[this.Posi - 2].Map.Copy();
			}
			else
			{
				this.Proj.Map = null;
			}

			this.LoadSelectors();

			this.Posi--;
			return true;
		}

		public bool Redo()
		{
			if (!this.CanRedo())
				return false;

			// Always record selectors momentarily, since they are never in snapshots.
			this.SaveSelectors();

			// Slot Posi holds the state recorded after the step that was undone. With Posi 2 and
			// Peak 3, slot 2 is restored and Posi becomes 3.
			if (this.Snapshots[this.Posi].Chars != null)
			{
				this.Proj.Chars = this.Snapshots[this.Posi].Chars.Copy();
			}
			else
			{
				this.Proj.Chars = null;
			}

			if (this.Snapshots[this.Posi].Tiles != null)
			{
				this.Proj.Tiles = this.Snapshots[this.Posi].Tiles.Copy();
			}
			else
			{
				this.Proj.Tiles = null;
			}

			if (this.Snapshots[this.Posi].Map != null)
			{
				this.Proj.Map = this.Snapshots[this.Posi].Map.Copy();
			}
			else
			{
				this.Proj.Map = null;
			}

			this.LoadSelectors();

			this.Posi++;
			return true;
		}

		public bool CanUndo()
		{
			return this.Posi >= 2;
		}

		public bool CanRedo()
		{
			return this.Posi < this.Peak;
		}

		// Cause Undo() and Redo() do not save selections...!	//!!
		private bool SaveSelectors()
		{
			if (this.Proj == null)
				return false;

			if (this.Proj.Chars != null)
			{
				this.CharsCs = this.Proj.Chars.Cs;
				this.CharsCa = this.Proj.Chars.Ca;
				this.CharsCb = this.Proj.Chars.Cb;
			}
			else
			{
				// With no chars loaded, zeros are stored, so a later restore starts from index 0.
				this.CharsCs = this.CharsCa = this.CharsCb = 0;
			}

			if (this.Proj.Tiles != null)
			{
				this.TilesCs = this.Proj.Tiles.Cs;
				this.TilesCa = this.Proj.Tiles.Ca;
				this.TilesCb = this.Proj.Tiles.Cb;

				// Only the selection points of the currently selected tile (index Cs) are
				// recorded.
				this.TileAx = this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointA.X;
				this.TileAy = this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointA.Y;
				this.TileBx = this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointB.X;
				this.TileBy = this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointB.Y;
			}
			else
			{
				this.TilesCs = this.TilesCa = this.TilesCb = 0;
				this.TileAx = this.TileAy = this.TileBx = this.TileBy = 0;
			}

			if (this.Proj.Map != null)
			{
				this.MapAx = this.Proj.Map.SelPointA.X;
				this.MapAy = this.Proj.Map.SelPointA.Y;
				this.MapBx = this.Proj.Map.SelPointB.X;
				this.MapBy = this.Proj.Map.SelPointB.Y;
			}
			else
			{
				this.MapAx = this.MapAy = this.MapBx = this.MapBy = 0;
			}

			return true;
		}

		private bool LoadSelectors()
		{
			if (this.Proj == null)
				return false;

			// After changes, check the bounds and clip them where necessary.

			if (this.Proj.Chars != null)
			{
				this.Proj.Chars.Cs = this.CharsCs;
				this.Proj.Chars.Ca = this.CharsCa;
				this.Proj.Chars.Cb = this.CharsCb;
				this.Proj.Chars.ClipSelectors();
			}

			if (this.Proj.Tiles != null)
			{
				this.Proj.Tiles.Cs = this.TilesCs;
				this.Proj.Tiles.Ca = this.TilesCa;
				this.Proj.Tiles.Cb = this.TilesCb;
				// The tile set's selectors are clipped before Items[Cs] is indexed, so the stored
				// tile index is checked against the restored set first.
				this.Proj.Tiles.ClipSelectors();

				this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointA.X = this.TileAx;
				this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointA.Y = this.TileAy;
				this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointB.X = this.TileBx;
				this.Proj.Tiles.Items[this.Proj.Tiles.Cs].SelPointB.Y = this.TileBy;
				this.Proj.Tiles.Items[this.Proj.Tiles.Cs].ClipSelectors();
			}

			if (this.Proj.Map != null)
			{
				this.Proj.Map.SelPointA.X = this.MapAx;
				this.Proj.Map.SelPointA.Y = this.MapAy;
				this.Proj.Map.SelPointB.X = this.MapBx;
				this.Proj.Map.SelPointB.Y = this.MapBy;
				this.Proj.Map.ClipSelectors();
			}

			return true;
		}
	}
}
