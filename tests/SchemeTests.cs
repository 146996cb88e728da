/*
 * Loads the test scheme and checks its messages, hints, field layout, defaults and indices, plus
 * how SchemeFromUrl refuses a missing file, an unknown scheme name and an unsupported source.
 */
using System;
using System.IO;
using System.Linq;
using ru.torreren.cgate;
using Xunit;

public class SchemeTests
{
    [Fact]
    public void SchemeGivesMessagesFieldsHintsAndIndices()
    {
        using (SchemeDesc scheme = SchemeDesc.SchemeFromUrl(TestScheme.Url))
        {
            Assert.Equal(new[] { "Plain", "AllTypes", "NoId", "Long" }, scheme.Messages.Select(m => m.Name));
            Assert.Equal("tests", scheme.Hints["owner"]);
            // Lookup by name and by id return the same description object.
            Assert.Same(scheme.Message["AllTypes"], scheme.MessageById[20]);
            // A message without an id is found by name only.
            Assert.Equal(0u, scheme.Message["NoId"].Id);
            Assert.Equal(new UInt32[] { 10, 20, 30 }, scheme.MessageById.Keys.OrderBy(k => k));

            // Each field aligned by its type (1, 2 or 4), the size rounded up to the largest.
            MessageDesc all = scheme.Message["AllTypes"];
            // v_i2 starts at 2 after the one-byte v_i1; v_c at 41 ends at 52 where v_b begins, v_d
            // follows at 56, v_s at 63, and v_t at 68 ends at 78, which rounds up to a size of 80.
            Assert.Equal(new UInt64[] { 0, 2, 4, 8, 16, 18, 20, 24, 32, 40, 41, 52, 56, 63, 68 }, all.Fields.Select(f => f.Offset));
            Assert.Equal(new UInt64[] { 1, 2, 4, 8, 1, 2, 4, 8, 8, 1, 11, 4, 7, 5, 10 }, all.Fields.Select(f => f.Size));
            Assert.Equal(80ul, all.Size);
            Assert.Equal(4ul, all.Align);

            MessageDesc plain = scheme.Message["Plain"];
            Assert.Equal("plain", plain.Hints["kind"]);
            FieldDesc code = plain.Fields[0];
            Assert.Equal((1u, "code", "Code of the order", "c10"), (code.Id, code.Name, code.Desc, code.Type));
            // The default text ABC is padded with zeros to the field's 11 bytes.
            Assert.Equal(new byte[] { (byte)'A', (byte)'B', (byte)'C', 0, 0, 0, 0, 0, 0, 0, 0 }, code.DefaultValue);
            Assert.Null(plain.Field["qty"].Desc);
            // A field with no default in the scheme has a null DefaultValue.
            Assert.Null(all.Field["v_i1"].DefaultValue);

            IndexDesc index = Assert.Single(plain.Indices);
            Assert.Equal("IDX_CODE", index.Name);
            Assert.Equal(new[] { "code", "qty" }, index.IndexFields.Select(f => f.Field.Name));
            // Each index field keeps its own sort order.
            Assert.Equal(new[] { SortOrder.Asc, SortOrder.Desc }, index.IndexFields.Select(f => f.SortOrder));
        }
    }

    [Fact]
    public void BadUrlsAreRefused()
    {
        String dir = Path.Combine(AppContext.BaseDirectory, "data");
        // A missing file, an unknown scheme name in an existing file and an MQ source each fail
        // differently.
        Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => SchemeDesc.SchemeFromUrl("|FILE|" + Path.Combine(dir, "none.ini") + "|test")).ErrCode);
        Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => SchemeDesc.SchemeFromUrl("|FILE|" + Path.Combine(dir, "test.ini") + "|other")).ErrCode);
        Assert.Equal(ErrorCode.Unsupported, Assert.Throws<CGateException>(() => SchemeDesc.SchemeFromUrl("|MQ|test")).ErrCode);
    }
}
