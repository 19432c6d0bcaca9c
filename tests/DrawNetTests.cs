/*
 * Drives the host with typed command scripts. Each test builds a JSON drawing from Dwg, runs
 * commands whose prompts are answered line by line, and saves to a second file. It then checks the
 * saved entities, the console text or the settings registry. Nodes and links are told apart by
 * their xdata string, read through XData. The workbook test chains three runs, each using the file
 * the previous one saved or wrote.
 */
using System.Collections.Generic;
using System.Linq;
using Caldaria.Toolcaz.UTILS;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>
    /// TCAZ_DRAWNET_SET / _NODE / _LINK / _XLS and TCAZ_TEXT_TO_BLOCK, typed in the host behind the
    /// gate; the exported workbook is drawn back with TCAZ_WFLOOR.
    /// </summary>
    public class DrawNetTests
    {
        // Node block NODO (attributes ID and COTA), the layers and linetype the settings name, a
        // plain line, a text and an mtext.
        const string Dwg = @"{ ""layers"": [ {""name"":""NODOS""}, {""name"":""TUBERIA""} ], ""linetypes"": [""DASHED""],
  ""blocks"": [ {""name"":""NODO"", ""entities"": [ {""type"":""ATTDEF"",""Tag"":""ID"",""Position"":[0,1,0]}, {""type"":""ATTDEF"",""Tag"":""COTA"",""TextString"":""0"",""Position"":[0,-1,0]} ]} ],
  ""entities"": [ {""handle"":""A1"",""type"":""LINE"",""StartPoint"":[0,0,0],""EndPoint"":[5,5,0]},
    {""handle"":""A2"",""type"":""TEXT"",""TextString"":""P-1"",""Position"":[3,4,0]},
    {""handle"":""A3"",""type"":""MTEXT"",""Contents"":""P-2"",""Location"":[7,8,0]} NODES ] }";

        // A node as TCAZ_DRAWNET_NODE leaves it.
        static string NodeJson(string handle, string id, int x) =>
            @", {""handle"":""" + handle + @""",""type"":""INSERT"",""block"":""NODO"",""Position"":[" + x + @",0,0],""attributes"":[{""Tag"":""ID"",""TextString"":""" + id + @"""}],""xdata"":[[""Caldaria"",[1000,""" + id + @"""]]]}";

        /// <summary>
        /// Fills the settings dialog fields by name and presses its button, so later commands in
        /// the same script use block NODO on layer NODOS, scale 2, width factor 0.8 and links on
        /// layer TUBERIA.
        /// </summary>
        const string Set = "TCAZ_DRAWNET_SET\ntxbDrawNet_Name=NODO\ntxbDrawNet_Layer=NODOS;1;DASHED;35\ntxbDrawNet_Scale=2\n" +
                           "txbDrawNet_WidthFactor=0.8\ntxbDrawNet_LinkLayer=TUBERIA\nchkGralSetPropLayer=true\nbtnDrawNetSettings\n";

        /// <summary>
        /// Each node from NodeJson starts with a comma, so replacing the NODES marker appends them
        /// to the entities array; with no nodes the marker simply disappears.
        /// </summary>
        static string Drawing(string name, string nodes = "") => TestHost.Drawing(name, Dwg.Replace("NODES", nodes));

        // Runs the script on the drawing, saves it and returns the saved entities and the console.
        static JArray Run(string script, string drawing, string saved, out string output)
        {
            TestHost.Session();
            // Every script ends with SAVE to the given file and QUIT, so the host exits and the
            // saved file can be read back.
            output = TestHost.Run(script + "SAVE " + TestHost.Path_(saved) + "\nQUIT\n", drawing);
            return (JArray)TestHost.Read(TestHost.Path_(saved))["entities"];
        }

        static JToken[] OfType(JArray entities, string type) => entities.Where(e => (string)e["type"] == type).ToArray();
        /// <summary>
        /// The first xdata list is [application, [1000, text]], so [1][1] is that text, which for
        /// NodeJson nodes is the node id.
        /// </summary>
        static string XData(JToken e) => (string)e["xdata"][0][1][1];

        [Fact]
        public void DrawNetSetSavesTheSettings()
        {
            Run(Set, Drawing("set.json"), "set-saved.json", out string output);
            Assert.Contains("[Mensaje] Settings: Configuración guardada", output);
            Assert.Equal("NODO", ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName"));
            Assert.Equal("NODOS;1;DASHED;35", ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckLayer"));
            Assert.Equal("TUBERIA", ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_LinkLayer"));
        }

        [Fact]
        public void DrawNetNodeInsertsTheBlockTaggedWithItsId()
        {
            // A block missing from the drawing is told before any prompt.
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_BckName", "NOEXISTE");
            // The first TCAZ_DRAWNET_NODE runs with the unknown block and only reports it; the Set
            // lines then restore NODO before the second one inserts at 10,20 with id "N 1".
            JArray saved = Run("TCAZ_DRAWNET_NODE\n" + Set + "TCAZ_DRAWNET_NODE\n10,20\nN 1\n", Drawing("node.json"), "node-saved.json", out string output);
            Assert.Contains("* El bloque NOEXISTE.", output);
            JToken node = Assert.Single(OfType(saved, "INSERT"));
            Assert.Equal("NODO", (string)node["block"]);
            Assert.Equal(new[] { 10.0, 20, 0 }, node["Position"].ToObject<double[]>());
            // ID takes the typed id with its space kept, while COTA keeps its definition's default
            // of 0.
            Assert.Equal(new[] { "N 1", "0" }, node["attributes"].Select(a => (string)a["TextString"]));
            Assert.Equal(0.8, (double)node["attributes"][0]["WidthFactor"]);
            Assert.Equal("N 1", XData(node));
            // Layer, colour 1 and linetype come from the Layer setting, and the scale factor 2.0
            // comes from txbDrawNet_Scale.
            Assert.Equal(new object[] { "NODOS", 1, "DASHED", 2.0 }, new object[] { (string)node["Layer"], (int)node["ColorIndex"], (string)node["Linetype"], (double)node["ScaleFactors"][0] });
        }

        [Fact]
        public void DrawNetLinkJoinsTwoNodesAndRefusesAPlainLine()
        {
            string dwg = Drawing("link.json", NodeJson("B1", "N1", 0) + NodeJson("B2", "N2", 30));
            // The first link is refused because A1 is a plain LINE; the second joins B1 at x 0 and
            // B2 at x 30, giving one polyline from (0,0) to (30,0).
            JArray saved = Run(Set + "TCAZ_DRAWNET_LINK\nB1\nA1\nTCAZ_DRAWNET_LINK\nB1\nB2\n", dwg, "link-saved.json", out string output);
            Assert.Contains("no es un nodo dibujado con TOOLCAZ", output);
            JToken link = Assert.Single(OfType(saved, "LWPOLYLINE"));
            Assert.Equal("N1-N2;from=N1;to=N2", XData(link));
            Assert.Equal("TUBERIA", (string)link["Layer"]);
            Assert.Equal(new[] { 0.0, 0, 30, 0 }, link["vertices"].SelectMany(v => v.ToObject<double[]>()));
        }

        [Fact]
        public void DrawNetXlsGivesTheWorkbookWaterFloorDrawsBack()
        {
            string nodes = Set + "TCAZ_DRAWNET_NODE\n0,0\nN1\nTCAZ_DRAWNET_NODE\n100,0\nN2\nTCAZ_DRAWNET_NODE\n100,50\nN3\n";
            JArray drawn = Run(nodes, Drawing("net.json"), "net-nodes.json", out _);
            // The handles are taken in saved order; the links below join h[0]-h[1] and h[1]-h[2],
            // which the later checks expect to be N1-N2 and N2-N3.
            string[] h = OfType(drawn, "INSERT").Select(e => (string)e["handle"]).ToArray();
            string xlsx = TestHost.Path_("red.xlsx");
            // Runs on the drawing the first run saved, adds two links, then exports ALL to
            // red.xlsx.
            Run("TCAZ_DRAWNET_LINK\n" + h[0] + "\n" + h[1] + "\nTCAZ_DRAWNET_LINK\n" + h[1] + "\n" + h[2] + "\nTCAZ_DRAWNET_XLS\nALL\n" + xlsx + "\n",
                TestHost.Path_("net-nodes.json"), "net-links.json", out string output);
            Assert.Contains("Topología exportada: 3 nodos y 2 tramos", output);

            // WaterFloor on an empty drawing with the same block and layers.
            string floor = "TCAZ_WFLOOR\nchkWBlocks=true\ntxbWBlocks_Scale=1\ntxbWBlocks_WidthFactor=1\nchkWBlocksMid=false\ntxbWBlocksMid_Scale=1\n" +
                           "txbWBlocksMid_WidthFactor=1\nchkWPolylines=true\nchk3D=false\nbtnWaterFloorDraw\n" + xlsx + "\n";
            // Draws the exported workbook into a fresh drawing that has the same block and layers.
            JArray back = Run(floor, Drawing("floor.json"), "floor-saved.json", out output);
            var at = OfType(back, "INSERT").ToDictionary(XData, e => e["Position"].ToObject<double[]>().Take(2));
            Assert.Equal(new[] { "N1", "N2", "N3" }, at.Keys.OrderBy(k => k));
            var links = OfType(back, "LWPOLYLINE").ToDictionary(XData, e => e["vertices"].SelectMany(v => v.ToObject<double[]>()));
            Assert.Equal(new[] { "N1-N2", "N2-N3" }, links.Keys.OrderBy(k => k));
            // Each link must run from its first node's X,Y to its second node's, so the export
            // kept both the topology and the coordinates.
            Assert.Equal(at["N1"].Concat(at["N2"]), links["N1-N2"]);
            Assert.Equal(at["N2"].Concat(at["N3"]), links["N2-N3"]);
        }

        [Fact]
        public void TextToBlockMakesNodesNamedByTheTexts()
        {
            JArray saved = Run(Set + "TCAZ_TEXT_TO_BLOCK\nA1 A2 A3\n", Drawing("text.json"), "text-saved.json", out _);
            var nodes = OfType(saved, "INSERT").ToDictionary(XData, e => e["Position"].ToObject<double[]>());
            // Only the text and the mtext become nodes; line A1 gives none.
            Assert.Equal(new[] { "P-1", "P-2" }, nodes.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 3.0, 4, 0 }, nodes["P-1"]);
            Assert.Equal(new[] { 7.0, 8, 0 }, nodes["P-2"]);
        }
    }
}
