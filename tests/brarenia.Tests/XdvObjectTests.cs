/*
 * Tests XdvObject's typed property store and ConfigProperty's type codes with xUnit facts and one
 * theory. Each XdvObject test builds a fresh object, so no state is shared between tests. It sets
 * values by name and reads them back through the untyped and typed getters. The first value stored
 * under a name fixes that property's type code. Each later value must convert into that type, or
 * the call throws.
 */
using System;
using brarenia.configuration;
using brarenia.dv;
using Xunit;

namespace brarenia.Tests
{
    public class XdvObjectTests
    {
        [Fact]
        public void FirstValueFixesTheTypeAndUpdatesConvertIntoIt()
        {
            var obj = new XdvObject();
            // In each pair the first value fixes the type, and the second is converted into it. So
            // "7" reads back as 7, 3 as "3", and 4 as 4.0.
            obj.SetPropertyValue("Count", 5);
            obj.SetPropertyValue("Count", "7");
            obj.SetPropertyValue("Name", "a");
            obj.SetPropertyValue("Name", 3);
            obj.SetPropertyValue("Amount", 2.5);
            obj.SetPropertyValue("Amount", 4);
            obj.SetPropertyValue("Flag", false);
            // On a boolean property "TRUE" reads back as true, while "yes" below raises no error
            // and reads back as false.
            obj.SetPropertyValue("Flag", "TRUE");
            obj.SetPropertyValue("Other", true);
            obj.SetPropertyValue("Other", "yes");

            Assert.Equal("N", obj.GetProperty("Count").FieldType);
            Assert.Equal(7, obj.GetPropertyValueN("Count"));
            Assert.Equal("3", obj.GetPropertyValueS("Name"));
            Assert.Equal("C", obj.GetProperty("Amount").FieldType);
            Assert.Equal(4.0, obj.GetPropertyValue("Amount"));
            Assert.True(obj.GetPropertyValueB("Flag"));
            Assert.False(obj.GetPropertyValueB("Other"));
        }

        [Fact]
        public void UpdatesThatDoNotFitTheTypeThrow()
        {
            var obj = new XdvObject();
            obj.SetPropertyValue("Count", 5);
            obj.SetPropertyValue("Date", new DateTime(2024, 3, 1));
            obj.SetPropertyValue("Name", "a");

            // Text that cannot be converted into the property's number or date type throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => obj.SetPropertyValue("Count", "x"));
            Assert.Throws<ArgumentOutOfRangeException>(() => obj.SetPropertyValue("Date", "no date"));
            // A property that carries only a name and no value is rejected with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => obj.SetProperty(new docuvita.Contract.Common.dvObjectProperty { FieldName = "Name" }));
            // A long as the first value has no type code on XdvObject and throws FormatException,
            // whereas ConfigProperty maps a long to S.
            Assert.Throws<FormatException>(() => obj.SetPropertyValue("Long", 5L));
            // Typed getters do not convert across types, so reading an N property as a string
            // throws.
            Assert.Throws<InvalidCastException>(() => obj.GetPropertyValueS("Count"));
        }

        [Fact]
        public void NamesMatchIgnoringCase()
        {
            var obj = new XdvObject();
            obj.SetPropertyValue("Amount", 1.5);
            // The same name in other casing updates the existing entry, so one property remains
            // and holds 2.5.
            obj.SetPropertyValue("AMOUNT", 2.5);

            Assert.Single(obj.GetProperties());
            Assert.Equal(2.5, obj.GetPropertyValueC("amount"));
        }

        [Fact]
        public void TypedGettersForMissingAndUnparsableValues()
        {
            var obj = new XdvObject();
            obj.SetPropertyValue("Text", "abc");

            // A missing name yields the type's maximum, or false and null, while unparsable text
            // below yields the minimum, so the two cases stay distinguishable.
            Assert.Equal(int.MaxValue, obj.GetPropertyValueN("Missing"));
            Assert.Equal(double.MaxValue, obj.GetPropertyValueC("Missing"));
            Assert.Equal(DateTime.MaxValue, obj.GetPropertyValueD("Missing"));
            Assert.False(obj.GetPropertyValueB("Missing"));
            Assert.Null(obj.GetPropertyValueS("Missing"));

            Assert.Equal(int.MinValue, obj.GetPropertyValueN("Text"));
            Assert.Equal(double.MinValue, obj.GetPropertyValueC("Text"));
            Assert.Equal(DateTime.MinValue, obj.GetPropertyValueD("Text"));
        }

        [Theory]
        [InlineData(1, "N")]
        [InlineData(true, "B")]
        [InlineData(1.5, "C")]
        [InlineData("x", "S")]
        [InlineData(1L, "S")]
        public void ConfigPropertyTakesItsTypeCodeFromTheValue(object value, string type)
        {
            // The theory rows map an int to N, a bool to B, a double to C, and a string or a long
            // to S.
            Assert.Equal(type, new ConfigProperty("Name", value).FieldTyp);
        }

        [Fact]
        public void ConfigPropertyTypeCodesOfDatesAndLists()
        {
            Assert.Equal("D", new ConfigProperty("Date", DateTime.Now).FieldTyp);
            Assert.Equal("L", new ConfigProperty("List", new System.Collections.Generic.List<ConfigProperty>()).FieldTyp);
            // A ConfigProperty built without arguments reports S.
            Assert.Equal("S", new ConfigProperty().FieldTyp);
        }
    }
}
