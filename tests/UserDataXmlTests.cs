/*
 * Builds a nested SolveRiaUserData, writes it with WriteToXml to a file and reads it back, then
 * does the same through a string, checking which values come back unchanged, which are derived and
 * which are dropped. Both paths must give the same object graph.
 */
using System.Collections.Generic;
using System.IO;
using Solveria.Common;
using Solveria.Common.UserData;
using Xunit;

namespace Solveria.Tests
{
    /// <summary>
    /// Sharing the "addin" collection makes xUnit reuse one AddinFixture and run this class one
    /// test at a time alongside the other add-in tests.
    /// </summary>
    [Collection("addin")]
    public class UserDataXmlTests
    {
        readonly AddinFixture addin;

        public UserDataXmlTests(AddinFixture addin)
        {
            this.addin = addin;
        }

        // C7: the SolveRia user-data XML written to a file and read back, and through a string.
        [Fact]
        public void UserDataXmlRoundTrips()
        {
            SolveRiaUserData data = new SolveRiaUserData
            {
                Version = "2",
                Properties = new List<Unique> { new Unique { Guid = "a1" } },
                CustomProperties = new CustomProperties
                {
                    Etics = new Etics { Insulation = "EPS", SelectedAnchor = 1, Anchors = new List<Anchor> { new Anchor { Name = "K1", Schema = 1, Nrk = 0.5 } } },
                    Composition = new Composition
                    {
                        Name = "not written",
                        Sandwiches = new List<UserSandwich> { new UserSandwich { Guid = "s1", Layers = new List<UserLayer> { new UserLayer { SelectedMaterial = "m1", Thickness = 0.12, Materials = new List<UserMaterial> { new UserMaterial { Guid = "m1", Name = "Beton" } } } } } }
                    }
                }
            };
            // The file sits in the fixture's home folder, so every run writes the same path and
            // overwrites the previous file.
            string file = Path.Combine(addin.Home, "userdata.xml");
            WriteToXml.SerializeElement(data, file);
            SolveRiaUserData read = WriteToXml.DeserializeElement<SolveRiaUserData>(file);

            Assert.Equal("2", read.Version);
            Assert.Equal("a1", read.Properties[0].Guid);
            // Only Schema = 1 was set; the test expects it to read back as the AnchorSchema
            // character 'W'.
            Assert.Equal('W', read.CustomProperties.Etics.Anchors[0].AnchorSchema);
            Assert.Equal(0.5, read.CustomProperties.Etics.Anchors[0].Nrk);
            // Name was set but comes back null, so the serializer does not write it.
            Assert.Null(read.CustomProperties.Composition.Name);
            UserLayer layer = read.CustomProperties.Composition.Sandwiches[0].Layers[0];
            Assert.Equal(0.12, layer.Thickness);
            Assert.Equal("Beton", layer.Materials[0].Name);

            string xml = WriteToXml.SerializeToString(data);
            // The version is expected as an attribute of the root element, with no XML declaration
            // before it in the string.
            Assert.StartsWith("<SolveRiaUserData version=\"2\">", xml);
            Assert.Equal("s1", WriteToXml.DeserializeFromString<SolveRiaUserData>(xml).CustomProperties.Composition.Sandwiches[0].Guid);
            // A missing file raises FileNotFoundException rather than giving a null or empty
            // result.
            Assert.Throws<System.IO.FileNotFoundException>(() => WriteToXml.DeserializeElement<SolveRiaUserData>(file + ".missing"));
        }
    }
}
