/*
 * Round-trips a folder through ZipUtils. A 300,000-byte file of seeded random bytes and a short
 * JSON text are compressed, unpacked into a nested Workshop/42 folder that does not exist yet, and
 * compared byte for byte and text for text.
 */
using System;
using System.IO;
using Utils;
using Xunit;

namespace Tests.Game
{
    public class WorkshopPackTests
    {
        [Fact]
        public void PackedMapFolderUnpacksToTheSameFiles()
        {
            var root = Path.Combine(Path.GetTempPath(), "rts-pack-" + Guid.NewGuid().ToString("N"));
            var source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            // Random bytes barely compress, so this checks that large incompressible content
            // survives; seed 7 gives the same data on every run.
            var big = new byte[300000];
            new Random(7).NextBytes(big);
            File.WriteAllBytes(Path.Combine(source, "preview.png"), big);
            File.WriteAllText(Path.Combine(source, "map.json"), "{\"GroundData\":{\"Columns\":40}}");
            try
            {
                var packed = ZipUtils.CompressDirectory(source);
                var target = Path.Combine(root, "Workshop", "42");
                ZipUtils.DecompressToDirectory(packed, target);

                Assert.Equal(big, File.ReadAllBytes(Path.Combine(target, "preview.png")));
                Assert.Equal("{\"GroundData\":{\"Columns\":40}}", File.ReadAllText(Path.Combine(target, "map.json")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
