/*
 * Records how well sets are laid out on a plate: assigned and disabled rows and columns, well-set
 * and replicate counts, each well's compound, and an optional row per named well set.
 * WellSetsPerRow comes from that row map when it has entries, and otherwise from NumWellSets
 * spread over the assigned rows. GetColumnIDsForColumnSet splits the sorted assigned columns into
 * that many equal groups, and GetCompoundWithLongestSeriesInColumnSet scans one group. Write
 * stores compounds by CompoundID; Read and Copy resolve those IDs against a caller-supplied list,
 * so any well whose ID is not in that list maps to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Pipetting
{
	public class WellAllocationInfo
	{
		public enum enAllocationStrategy
		{
			RowWise,
			ColumnWise,
			RowWiseBunched,
			ColumnWiseBunched
		}

		const string name = "WellAllocationInfo";
		/// <summary>
		/// Written into the Version attribute; Read parses it but does not act on its value.
		/// </summary>
		const int writeVersion = 2;

		/// <summary>
		/// The collections are get-only and created in the constructor; Read and Copy clear and
		/// refill them in place rather than replacing them.
		/// </summary>
		public HashSet<int> AssignedRows { get; }
		public HashSet<int> AssignedColumns { get; }

		public HashSet<int> DisabledRows { get; }
		public HashSet<int> DisabledColumns { get; }
		public int NumWellSets { get; set; }
		public int NumReplicates { get; set; }
		/// <summary>
		/// With the row map {A:0, B:0, C:1}, row 0 holds 2 sets and row 1 holds 1, so the result is
		/// 2. With an empty map, 5 well sets over 2 assigned rows give ceiling(2.5) = 3. When no
		/// rows are assigned the result is 0, even if the map has entries.
		/// </summary>
		public int WellSetsPerRow
		{
			get
			{
				if (AssignedRows.Count == 0)
					return 0;
				else
				{
					if (RowIDPerWellSet.Count > 0)
					{
						return RowIDPerWellSet.Values.Distinct().ToDictionary(x => x, x => RowIDPerWellSet.Values.Count(y => y == x)).Values.Max();
					}
					else
					{
						return (int)Math.Ceiling((double)NumWellSets / (double)AssignedRows.Count);
					}
				}
			}
		}
		public Dictionary<int, Compound> WellsToCompounds { get; }
		public Dictionary<string, int> RowIDPerWellSet { get; } //stores row ID for each well set name
		public enAllocationStrategy Strategy { get; set; }

		public WellAllocationInfo()
		{
			AssignedRows = new HashSet<int>();
			AssignedColumns = new HashSet<int>();
			DisabledRows = new HashSet<int>();
			DisabledColumns = new HashSet<int>();
			WellsToCompounds = new Dictionary<int, Compound>();
			RowIDPerWellSet = new Dictionary<string, int>();
			Strategy = enAllocationStrategy.RowWise;
		}

		/// <summary>
		/// Computes the well IDs for the columns assigned for a specific column set in 'assigned columns' mode.
		/// </summary>
		/// <param name="columnSet">The column set in 'assigned columns' mode (starts with 0)</param>
		public List<int> GetColumnIDsForColumnSet(int columnSet)
		{
			// When WellSetsPerRow is 0, every columnSet fails one of these two checks, so the
			// modulo below never divides by zero.
			if (columnSet >= WellSetsPerRow)
				throw new ArgumentException("columnSet has to be smaller than WellSetsPerRow");
			else if (columnSet < 0)
				throw new ArgumentException("columnSet has to be non-negative");

			if (AssignedColumns.Count % WellSetsPerRow != 0)
				throw new ArgumentException("The number of assigned columns has to be a multiple of the WellSetsPerRow!");

			// With assigned columns {1,2,3,7,8,9} and WellSetsPerRow 2, each set gets 3 columns;
			// set 1 skips 3 and takes 7, 8 and 9.
			int columnsPerColumnSet = AssignedColumns.Count / WellSetsPerRow;

			return AssignedColumns.OrderBy(x => x).Skip(columnsPerColumnSet * columnSet).Take(columnsPerColumnSet).ToList();
		}

		/// <summary>
		/// Computes the compound with the longest series in a the column set 'assigned columns' mode.
		/// </summary>
		/// <param name="columnSet">The column set in 'assigned columns' mode (starts with 0)</param>
		/// <param name="plate">Needed to compute well IDs from (row, column)</param>
		public (Compound longestCompound, int longestSeriesLength) GetCompoundWithLongestSeriesInColumnSet(int columnSet, InfoPlate plate)
		{
			// Argument checks happen inside this call, and its exceptions propagate to the caller.
			var assignedColumns = GetColumnIDsForColumnSet(columnSet);

			int longestSeriesLength = 0; //longest series length per column set
			Compound longestCompound = null;

			foreach (int row in AssignedRows)
			{
				foreach (int column in assignedColumns)
				{
					// GetWell takes the column first, then the row.
					int wellID = plate.GetWell(column, row).ID;
					if (WellsToCompounds.ContainsKey(wellID) && WellsToCompounds[wellID] != null)
					{
						var series = WellsToCompounds[wellID].WellSeries(wellID);
						// One entry of the series is not counted, or two when it has a wash-out
						// phase; for example, 5 entries with wash-out count as 3.
						int seriesLength = series.Count - (series.HasWashOutPhase ? 2 : 1);
						// The comparison is strict, so the first compound met keeps a tie. If no
						// well has a compound, the result is (null, 0).
						if (seriesLength > longestSeriesLength)
						{
							longestSeriesLength = seriesLength;
							longestCompound = WellsToCompounds[wellID];
						}
					}
				}
			}
			return (longestCompound, longestSeriesLength);
		}

		#region Write, read, copy
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString("Version", writeVersion.ToString());

			// Each set is written as a sorted, comma-separated list, which Read splits and parses
			// back.
			writer.WriteElementString("AssignedRows", string.Join(",", AssignedRows.OrderBy(x => x)));
			writer.WriteElementString("AssignedColumns", string.Join(",", AssignedColumns.OrderBy(x => x)));
			writer.WriteElementString("DisabledRows", string.Join(",", DisabledRows.OrderBy(x => x)));
			writer.WriteElementString("DisabledColumns", string.Join(",", DisabledColumns.OrderBy(x => x)));

			writer.WriteElementString("NumWellSets", NumWellSets.ToString());
			writer.WriteElementString("NumReplicates", NumReplicates.ToString());

			writer.WriteStartElement("WellsToCompounds");
			writer.WriteAttributeString("Count", WellsToCompounds.Count.ToString());
			foreach (int wellID in WellsToCompounds.Keys.OrderBy(x => x))
			{
				writer.WriteStartElement("WellToCompound");
				writer.WriteAttributeString("Well", wellID.ToString());
				// The null-conditional lets a well with no compound still be written as an entry.
				writer.WriteAttributeString("CompoundID", WellsToCompounds[wellID]?.CompoundID);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			//Row IDs per well set
			writer.WriteStartElement("RowIDPerWellSet");
			writer.WriteAttributeString("Count", RowIDPerWellSet.Count.ToString());
			// Written in dictionary enumeration order, without sorting.
			foreach (string wellSetName in RowIDPerWellSet.Keys)
			{
				writer.WriteStartElement("RowIDWellSet");
				writer.WriteAttributeString("WellSet", wellSetName);
				writer.WriteAttributeString("RowID", RowIDPerWellSet[wellSetName].ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteElementString("Strategy", Strategy.ToString());

			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader just before the WellAllocationInfo start tag and throws
		/// FieldAccessException otherwise. A missing or non-numeric Version makes int.Parse throw
		/// even though the value is discarded.
		/// </summary>
		public void Read(XmlReader reader, List<Compound> compounds)
		{
			reader.Read();
			reader.IsStartElement();
			if (name == reader.Name)
				int.Parse(reader.GetAttribute("Version"));
			else
				throw new FieldAccessException("Cannot read WellAllocationInfo from settings file.");

			bool hasMore = reader.Read();
			while (hasMore)
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;

				// Empty elements are skipped, so their fields keep whatever values they held
				// before.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.Name == "AssignedRows")
					{
						AssignedRows.Clear();
						// ReadString returns the element's text; a part of it that is not an
						// integer makes int.Parse throw.
						string val = reader.ReadString();
						foreach (string v in val.Split(','))
						{
							AssignedRows.Add(int.Parse(v));
						}
					}
					else if (reader.Name == "AssignedColumns")
					{
						AssignedColumns.Clear();
						string val = reader.ReadString();
						foreach (string v in val.Split(','))
						{
							AssignedColumns.Add(int.Parse(v));
						}
					}
					if (reader.Name == "DisabledRows")
					{
						DisabledRows.Clear();
						string val = reader.ReadString();
						foreach (string v in val.Split(','))
						{
							DisabledRows.Add(int.Parse(v));
						}
					}
					else if (reader.Name == "DisabledColumns")
					{
						DisabledColumns.Clear();
						string val = reader.ReadString();
						foreach (string v in val.Split(','))
						{
							DisabledColumns.Add(int.Parse(v));
						}
					}
					else if (reader.Name == "NumWellSets")
					{
						NumWellSets = int.Parse(reader.ReadString());
					}
					else if (reader.Name == "NumReplicates")
					{
						NumReplicates = int.Parse(reader.ReadString());
					}
					else if (reader.Name == "WellsToCompounds")
					{
						WellsToCompounds.Clear();
						// Count decides how many WellToCompound entries are taken, each located
						// with ReadToFollowing; a repeated well ID makes Add throw.
						int count = int.Parse(reader.GetAttribute("Count"));
						for (int i = 0; i < count; i++)
						{
							reader.ReadToFollowing("WellToCompound");
							int wellID = int.Parse(reader.GetAttribute("Well"));
							string compoundID = reader.GetAttribute("CompoundID");
							// A CompoundID with no match in compounds maps the well to null; if
							// several match, the first one wins.
							WellsToCompounds.Add(wellID, compounds.Where(x => x.CompoundID == compoundID).FirstOrDefault());
						}
					}
					else if (reader.Name == "RowIDPerWellSet")
					{
						RowIDPerWellSet.Clear();
						int count = int.Parse(reader.GetAttribute("Count"));
						for (int i = 0; i < count; i++)
						{
							reader.ReadToFollowing("RowIDWellSet");
							string wellSetName = reader.GetAttribute("WellSet");
							int rowID = int.Parse(reader.GetAttribute("RowID"));
							// A repeated well-set name makes Add throw.
							RowIDPerWellSet.Add(wellSetName, rowID);
						}
					}
					else if (reader.Name == "Strategy")
					{
						// Parses the enum name that Write produced with Strategy.ToString.
						Strategy = (enAllocationStrategy)Enum.Parse(typeof(enAllocationStrategy), reader.ReadString());
					}
				}

				hasMore = reader.Read();
			}
		}


		/// <summary>
		/// Compounds are looked up by CompoundID in the given list instead of being taken from
		/// other, so this instance points at the caller's compound objects, and an ID that is
		/// missing from the list becomes null.
		/// </summary>
		public void Copy(WellAllocationInfo other, List<Compound> compounds)
		{
			AssignedRows.Clear();
			foreach (int rowID in other.AssignedRows)
				AssignedRows.Add(rowID);

			AssignedColumns.Clear();
			foreach (int columnID in other.AssignedColumns)
				AssignedColumns.Add(columnID);

			DisabledRows.Clear();
			foreach (int rowID in other.DisabledRows)
				DisabledRows.Add(rowID);

			DisabledColumns.Clear();
			foreach (int columnID in other.DisabledColumns)
				DisabledColumns.Add(columnID);

			NumWellSets = other.NumWellSets;
			NumReplicates = other.NumReplicates;

			WellsToCompounds.Clear();
			foreach (KeyValuePair<int, Compound> kvp in other.WellsToCompounds)
			{
				WellsToCompounds.Add(kvp.Key, kvp.Value == null ? null : compounds.Where(x => x.CompoundID == kvp.Value.CompoundID).FirstOrDefault());
			}

			RowIDPerWellSet.Clear();
			foreach (var kvp in other.RowIDPerWellSet)
			{
				RowIDPerWellSet.Add(kvp.Key, kvp.Value);
			}

			Strategy = other.Strategy;
		}
		#endregion

	}
}
