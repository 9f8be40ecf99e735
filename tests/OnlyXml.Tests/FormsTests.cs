using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	public class FormsTests
	{
		// Ctrl+G: the line ends LineCounter finds map each line number to its first character,
		// and the line after the last '\n' is the last one offered.
		[Fact]
		public void GotoLineNumber_MapsLineCounterLinesToStartPositions()
		{
			LineCounter counter = new LineCounter();
			counter.Go("ab\ncd\n\nef");

			Assert.Equal(4, GotoLineNumber.LastLine(counter.LineNumberChar));
			Assert.Equal(0, GotoLineNumber.LineStart(counter.LineNumberChar, 1));
			Assert.Equal(3, GotoLineNumber.LineStart(counter.LineNumberChar, 2));
			Assert.Equal(6, GotoLineNumber.LineStart(counter.LineNumberChar, 3));
			Assert.Equal(7, GotoLineNumber.LineStart(counter.LineNumberChar, 4));
		}
	}
}
