/*
 * Checks the common library's number and date parsers and the conversion of a data object to its
 * descriptor, each by asserting on literal inputs.
 */
using System;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests
{
    public class CommonTests
    {
        [Fact]
        public void NumbersAndDatesAreReadFromTextOrRefused()
        {
            // Group separators are accepted, and so are surrounding spaces with an exponent; text
            // that is not wholly a number gives null rather than zero.
            Assert.Equal(1234.5, NumberValidator.GetDouble("1,234.5"));
            Assert.Equal(-2e3, NumberValidator.GetDouble(" -2E3 "));
            Assert.Null(NumberValidator.GetDouble("12 apples"));
            Assert.Null(NumberValidator.GetDouble(""));

            Assert.Equal(new DateTime(2021, 3, 4), DateAlg.DateTimeValidation("2021-03-04"));
            // Unreadable or empty text is reported as DateTime.MinValue, not as an exception.
            Assert.Equal(DateTime.MinValue, DateAlg.DateTimeValidation("not a date"));
            Assert.Equal(DateTime.MinValue, DateAlg.DateTimeValidation(""));
        }

        [Fact]
        public void DataDescribesItselfByTypeLengthAndName()
        {
            var type = new DataTypeDto { TypeName = "Integer" };
            var descriptor = new HeliumDataDto { Name = "Count", DataType = type, Data = new System.Collections.Generic.List<string> { "1", "2" } }.ToDataDescriptorDto();
            // Assert.Same shows the descriptor holds the very type instance; the length is the
            // count of Data entries (two here) and the header is the Name.
            Assert.Same(type, descriptor.DataType);
            Assert.Equal(2, descriptor.DataLength);
            Assert.Equal("Count", descriptor.Header);
            Assert.True(descriptor.HasHeader);
            // With no Name set, HasHeader is false.
            Assert.False(new HeliumDataDto { DataType = type, Data = new System.Collections.Generic.List<string>() }.ToDataDescriptorDto().HasHeader);
        }
    }
}
