/*
 * Tests the generic xData data access against pal_User rows. A shared fixture inserts three tagged
 * users once for the class and deletes them by customerCode afterwards, and each test filters on
 * that tag so other rows don't affect results. The cases pin down the criteria value syntax (~<>,
 * ~>, ~<, ~(), ~%, ~DATEONLY), sorting, typed table output, id generation and which connection the
 * last bool argument selects.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using framework_business;
using MySqlConnector;
using Xunit;

// Three users tagged by a unique customerCode; names are tag + "a" / "b" / "c, it's".
public class XDataFixture : IDisposable
{
    public readonly string Tag = "XT" + Guid.NewGuid().ToString("N").Substring(0, 8);
    public readonly int[] Ids;

    public XDataFixture()
    {
        // Each tuple is name suffix, userType, dateCreated and isActive; recId is passed as
        // int.MaxValue to show SaveTyped assigns its own id, and Ids keeps the returned ids in
        // order a, b, c.
        Ids = new[] { ("a", 1, new DateTime(2020, 1, 2, 10, 0, 0), true), ("b", 2, new DateTime(2020, 1, 3), false),
                      ("c, it's", 3, new DateTime(2020, 1, 3, 23, 0, 0), true) }
            .Select(u => xData.SaveTyped("recId", typeof(oUser), new oUser { recId = int.MaxValue, name = Tag + u.Item1, userType = u.Item2,
                dateCreated = u.Item3, isActive = u.Item4, customerCode = Tag }, "pal_", true)).ToArray();
    }

    public void Dispose() => xData.DeleteTyped("customerCode", Tag, typeof(oUser), "pal_", true);
}

/// <summary>
/// The connection test rewrites a process-wide connection string, so this collection doesn't run in
/// parallel with others.
/// </summary>
[CollectionDefinition("xData", DisableParallelization = true)]
public class XDataCollection { }

[Collection("xData")]
public class XDataTests : IClassFixture<XDataFixture>
{
    readonly XDataFixture fx;
    public XDataTests(XDataFixture fx) { this.fx = fx; }

    string Names(System.Collections.IEnumerable users) =>
        string.Join("|", users.Cast<oUser>().Select(u => u.name.Substring(fx.Tag.Length, 1)).OrderBy(n => n));

    /// <summary>
    /// Fields and values are comma-separated pairs; with ~DATEONLY, b (midnight) and c (23:00) both
    /// match 01/03/2020, the value "c, it's" must still match whole despite its comma, and a
    /// padded, differently cased " CustomerCode " still matches.
    /// </summary>
    [Theory]
    [InlineData("customerCode,name", "{tag},{tag}a", "a")]
    [InlineData("customerCode,name", "{tag},~<>{tag}a", "b|c")]
    [InlineData("customerCode,userType", "{tag},~>1", "b|c")]
    [InlineData("customerCode,userType", "{tag},~<2", "a")]
    [InlineData("customerCode,name", "{tag},~(){tag}a|{tag}b", "a|b")]
    [InlineData("customerCode,name", "{tag},~%it's", "c")]
    [InlineData("customerCode,~DATEONLYdateCreated", "{tag},01/03/2020", "b|c")]
    [InlineData("customerCode,isActive", "{tag},1", "a|c")]
    [InlineData("customerCode,name", "{tag},{tag}c, it's", "c")]
    [InlineData("name", "{tag}c, it's", "c")]
    [InlineData(" CustomerCode ", "{tag}", "a|b|c")]
    public void Criteria_select_the_matching_rows(string fields, string values, string expected)
    {
        Assert.Equal(expected, Names(xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), fields, values.Replace("{tag}", fx.Tag), "", "pal_", true)));
    }

    [Fact]
    public void Sort_with_DESC_and_typed_table()
    {
        DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "customerCode", fx.Tag, "userType DESC, name", "pal_", true);
        // userType DESC orders c (3), b (2), a (1).
        Assert.Equal("c, it's|b|a", string.Join("|", dt.Rows.Cast<DataRow>().Select(r => ((string)r["name"]).Substring(fx.Tag.Length))));
        Assert.Equal(typeof(bool), dt.Columns["isActive"].DataType);
        // The table has typed columns, isActive as bool, and no primary key.
        Assert.Empty(dt.PrimaryKey);
    }

    [Fact]
    public void Empty_criteria_return_all_rows()
    {
        var all = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "", "", "", "pal_", true).Cast<oUser>();
        // Empty fields and values apply no filter, so other rows come too; only the three tagged
        // ones are counted.
        Assert.Equal(3, all.Count(u => u.customerCode == fx.Tag));
    }

    [Fact]
    public void SaveTyped_ignores_the_key_and_returns_the_new_id()
    {
        // No id may come back as the int.MaxValue that was passed in.
        Assert.All(fx.Ids, id => Assert.InRange(id, 1, int.MaxValue - 1));
        Assert.Equal(fx.Tag + "a", Db.Scalar("SELECT name FROM pal_User WHERE recId = @p0", fx.Ids[0]));
    }

    [Fact]
    public void Last_bool_picks_the_central_or_installation_connection()
    {
        ConnectionStringSettings central = ConfigurationManager.ConnectionStrings["central"];
        string keep = central.ConnectionString;
        // A ConnectionStringSettings loaded from config is read-only; clearing each private bool
        // field whose name holds "readonly" up the type chain allows setting ConnectionString at
        // runtime.
        for (Type t = central.GetType(); t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (f.FieldType == typeof(bool) && f.Name.ToLower().Contains("readonly")) f.SetValue(central, false);
        // information_schema has no pal_User table, so the query with true fails while false uses
        // the other connection and still finds three rows.
        central.ConnectionString = keep.Replace("Database=pal", "Database=information_schema");
        // The finally restores the original string even when an assertion fails.
        try
        {
            Assert.Throws<MySqlException>(() => xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "customerCode", fx.Tag, "", "pal_", true));
            Assert.Equal(3, xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "customerCode", fx.Tag, "", "pal_", false).Count);
        }
        finally { central.ConnectionString = keep; }
    }
}
