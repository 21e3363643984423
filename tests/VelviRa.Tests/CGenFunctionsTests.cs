using NUnit.Framework;

namespace VelviRa.Tests
{
    [TestFixture]
    public class CGenFunctionsTests
    {
        [Test]
        public void ConvertNumberToWord_SpellsIndianUnits()
        {
            Assert.AreEqual("One Crore Twenty Three Lac Forty Five Thousand Six Hundred Seventy Eight",
                new CGenFunctions().ConvertNumberToWord(12345678).Trim());
        }
    }
}
