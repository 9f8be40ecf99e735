using System;
using System.Collections.Generic; // IComparer

namespace XmlTester
{
	/// <summary>
	/// Serves as a wrapper for a file name that records the order of addition.
	/// </summary>
	/// <remarks>
	/// Has static members connected to the RecentFiles class.
	/// </remarks>
	public class RecentFile
		{
		/// <summary>
		/// This counter is shared by every instance; starting at -1 gives the first entry index 0.
		/// </summary>
		private static int maxIndex = -1;
		private string name;
		private int placeIndex;

		/// <summary>
		/// Private constructor.  Used only by CreateFromLine.
		/// </summary>
		/// <param name="newName">The file name.</param>
		/// <param name="newIndex">The index.</param>
		private RecentFile(string newName, int newIndex)
			{
			name = newName;
			placeIndex = newIndex;
			// Loading a saved line raises the shared counter, so entries created later always sort
			// newer than anything loaded. For example, loading indexes 3 and 7 leaves maxIndex at
			// 7, and the next new entry gets 8.
			if(newIndex > maxIndex)
				{
				maxIndex = newIndex;
				} // if
			} // RecentFile(string, int)

		/// <summary>
		/// Initializes a new instance of the <see cref="RecentFile"/> class.
		/// </summary>
		/// <param name="newName">The file name.</param>
		public RecentFile(string newName)
			{
			name = newName;
			placeIndex = maxIndex + 1;
			maxIndex = placeIndex;
			} // RecentFile(string)

		/// <summary>
		/// Updates the RecentFile to match the present.
		/// </summary>
		public void Refresh()
			{
			// The old index is not reused, so indexes can have gaps.
			placeIndex = maxIndex + 1;
			maxIndex = placeIndex;
			} // Refresh()

		/// <summary>
		/// Exports the RecentFile's name and index in a form suitable for file export.
		/// </summary>
		/// <returns>A string representation of the RecentFile.</returns>
		public string FileValue()
			{
			// This produces the "name,index" form that CreateFromLine reads back, e.g. "a.txt,4".
			return name + "," + placeIndex;
			} // FileValue()

		/// <summary>
		/// Creates a RecentFile based on the passed string, if that string has the right form.
		/// </summary>
		/// <param name="line">The line of text to base the new instance.</param>
		/// <returns>A RecentFile based on the passed string, or null.</returns>
		public static RecentFile CreateFromLine(string line)
			{
			RecentFile ans;
			try
				{
				// Only the first two comma-separated fields are read and any further fields are
				// ignored. A name that itself contains a comma is therefore cut short, or the line
				// is rejected.
				string[] parts = line.Split(new char[] { ',' });
				// A name that is empty or only whitespace gives null.
				if(parts[0].Trim() == string.Empty)
					{
					ans = null;
					}
				else
					{
					ans = new RecentFile(parts[0].Trim(), Convert.ToInt32(parts[1].Trim()));
					} // if
				}
			catch
				{
				// A null line, a missing index field or a non-integer index all end up here and
				// give null instead of an exception.
				ans = null;
				} // try/catch(*)

			return ans;
			} // CreateFromLine(string)

		/// <summary>
		/// Returns an alphabetical comparer <see cref="RecentFile"/> items.
		/// </summary>
		/// <returns>An alphabetical comparer <see cref="RecentFile"/> items</returns>
		public static NameComparer CreateNameComparer()
			{
			return new NameComparer();
			} // CreateNameComparer()

		/// <summary>
		/// Returns an chronological comparer <see cref="RecentFile"/> items.
		/// </summary>
		/// <returns>An chronological comparer <see cref="RecentFile"/> items</returns>
		public static AgeComparer CreateAgeComparer()
			{
			return new AgeComparer();
			} // CreateAgeComparer()

		/// <summary>
		/// Gets the name of the <see cref="RecentFile"/>
		/// </summary>
		/// <value>The name of the <see cref="RecentFile"/></value>
		public string Name
			{
			get
				{
				return name;
				} // get
			} // Name

		/// <summary>
		/// Gets the age of the <see cref="RecentFile"/>, where newer items have higher values.
		/// </summary>
		/// <value>The age of the <see cref="RecentFile"/>, where newer items have higher values.</value>
		public int PlaceIndex
			{
			get
				{
				return placeIndex;
				} // get
			} // PlaceIndex

		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Compares <see cref="RecentFile"/>s by name.
		/// </summary>
		public class NameComparer : IComparer<RecentFile>
			{
			/// <summary>
			/// Compares two <see cref="RecentFile"/>s by their names.
			/// </summary>
			/// <param name="x">The first object to compare.</param>
			/// <param name="y">The second object to compare.</param>
			/// <returns>
			/// Less than zero if <paramref name="x"/> comes before <paramref name="y"/>, zero if they are equal,
			/// greater than zero if <paramref name="x"/> comes after <paramref name="y"/>.
			/// </returns>
			public int Compare(RecentFile x, RecentFile y)
				{
				// string.CompareTo uses the current culture's ordering.
				return x.Name.CompareTo(y.Name);
				} // Compare(RecentFile, RecentFile)
			} // class NameComparer

		/// <summary>
		/// Compares <see cref="RecentFile"/>s by chronology.
		/// </summary>
		public class AgeComparer : IComparer<RecentFile>
			{
			/// <summary>
			/// Compares two <see cref="RecentFile"/>s by their place indexes.
			/// </summary>
			/// <param name="x">The first object to compare.</param>
			/// <param name="y">The second object to compare.</param>
			/// <returns>
			/// Less than zero if <paramref name="x"/> is older than <paramref name="y"/>, zero if they are equal,
			/// greater than zero if <paramref name="x"/> is newer than <paramref name="y"/>.
			/// </returns>
			public int Compare(RecentFile x, RecentFile y)
				{
				return x.PlaceIndex - y.PlaceIndex;
				} // Compare(RecentFile, RecentFile)
			} // class AgeComparer
		} // class RecentFile
	} // XmlTester
