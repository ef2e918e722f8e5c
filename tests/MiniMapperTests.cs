/*
 * Tests a mapper that turns DataTable rows or IDataReader records into Row objects, with every
 * test built on one shared two-row table. The table's column names differ from Row's property
 * names in case and in type, so the tests cover case-insensitive matching, MapFrom renaming,
 * text-to-number conversion, DBNull values, text that cannot be converted, and two properties that
 * resolve to the same column.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

public class Row
{
    public int Id { get; set; }
    [MapFrom("full_name")] public string Name { get; set; }
    public int? Age { get; set; }
    public string Note { get; set; } = "ctor";
    public int Count { get; set; } = -1;
    public string Code { get; set; }
    /// <summary>
    /// Both Code and this property resolve to the code column, and the tests expect only this
    /// property to receive its value.
    /// </summary>
    [MapFrom("CODE")] public string Other { get; set; }
}

public class MiniMapperTests
{
    static DataTable Table()
    {
        var dt = new DataTable();
        // ID holds long values while Row.Id is int, so mapping it requires a conversion.
        dt.Columns.Add("ID", typeof(long));
        foreach (var c in new[] { "full_name", "age", "Note", "Count", "code", "unused" }) dt.Columns.Add(c);
        // In row 0, age "30" must become 30, Note is DBNull so it keeps "ctor", and Count "abc"
        // cannot convert so it stays -1.
        dt.Rows.Add(1L, "Ann", "30", DBNull.Value, "abc", "X", "u");
        dt.Rows.Add(2L, "Bob", DBNull.Value, "n", "7", "Y", "u");
        return dt;
    }

    [Fact]
    public void MapListReadsEveryRowOfAReaderInOrder() =>
        Assert.Equal(new[] { 1, 2 }, MiniMapper.MapList<Row>(Table().CreateDataReader()).Select(r => r.Id));

    [Fact]
    public void MapListOfATableMapsItsRowsAndNullGivesEmpty()
    {
        Assert.Equal(new[] { 1, 2 }, MiniMapper.MapList<Row>(Table()).Select(r => r.Id));
        // A null table is expected to give an empty list rather than throw.
        Assert.Empty(MiniMapper.MapList<Row>((DataTable)null));
    }

    [Fact]
    public void MapMapsTheCurrentRow()
    {
        var reader = Table().CreateDataReader();
        reader.Read();
        // After two reads the reader sits on the second record, so Map is expected to return Id 2.
        reader.Read();
        Assert.Equal(2, MiniMapper.Map<Row>(reader).Id);
    }

    [Fact]
    public void MapFromFillsAPropertyFromAnotherColumn() =>
        Assert.Equal("Ann", MiniMapper.MapList<Row>(Table())[0].Name);

    [Fact]
    public void NullKeepsTheCtorValueAndALaterPropertyTakesASharedColumn()
    {
        var rows = MiniMapper.MapList<Row>(Table());
        Assert.Equal("ctor", rows[0].Note);
        Assert.Equal("n", rows[1].Note);
        Assert.Null(rows[0].Code);
        Assert.Equal("X", rows[0].Other);
    }

    [Fact]
    public void ValuesAreConvertedAndABadOneLeavesThePropertyAsItWas()
    {
        var rows = MiniMapper.MapList<Row>(Table());
        Assert.Equal(30, rows[0].Age);
        Assert.Equal(-1, rows[0].Count);
        Assert.Equal(7, rows[1].Count);
        Assert.Equal("X", rows[0].Other);
    }
}
