// Stand-in for the LORREDOR web API: small but real placeholder files (PNG, PDF, XLSX, PPTX, COLLADA) for textures and export results.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;

namespace LorredorApi
{
    public static class Placeholders
    {
        public static string ContentType(string format) => format switch
        {
            "png" => "image/png",
            "pdf" => "application/pdf",
            "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            "dae" => "model/vnd.collada+xml",
            "json" => "application/json",
            "xml" => "text/xml; charset=utf-8",
            "csv" => "text/csv; charset=utf-8",
            _ => "application/octet-stream"
        };

        public static byte[] Make(string format, string title, string[] lines) => format switch
        {
            "png" => Png(320, 200, 0xD8, 0xE4, 0xF0),
            "pdf" => Pdf(title, lines),
            "xlsx" => Xlsx(title, lines),
            "pptx" => Pptx(title, lines),
            "dae" => Dae(title),
            _ => Encoding.UTF8.GetBytes(title + "\n" + string.Join("\n", lines))
        };

        // ---- PNG: 8-bit RGB, one colour, a darker 1-pixel frame ----

        public static byte[] Png(int width, int height, byte r, byte g, byte b)
        {
            var raw = new byte[height * (1 + width * 3)];
            for (int y = 0, o = 0; y < height; y++)
            {
                raw[o++] = 0; // filter: none
                for (var x = 0; x < width; x++)
                {
                    var edge = x == 0 || y == 0 || x == width - 1 || y == height - 1;
                    raw[o++] = edge ? (byte)(r / 2) : r;
                    raw[o++] = edge ? (byte)(g / 2) : g;
                    raw[o++] = edge ? (byte)(b / 2) : b;
                }
            }
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width);
            BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 2; // bit depth 8, colour type RGB
            Chunk(ms, "IHDR", ihdr);
            using (var z = new MemoryStream())
            {
                using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
                Chunk(ms, "IDAT", z.ToArray());
            }
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        /// <summary>A PNG whose colour comes from a `#RRGGBB` text, else from a hash of the seed text.</summary>
        public static byte[] Png(string seed, string hexColor, int size = 16)
        {
            if (hexColor is { Length: 7 } && hexColor[0] == '#' && uint.TryParse(hexColor.AsSpan(1), System.Globalization.NumberStyles.HexNumber, null, out var rgb))
                return Png(size, size, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            var h = Crc(Encoding.UTF8.GetBytes(seed ?? ""), 0, (seed ?? "").Length);
            return Png(size, size, (byte)(0x60 | h >> 16 & 0x9F), (byte)(0x60 | h >> 8 & 0x9F), (byte)(0x60 | h & 0x9F));
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);
            BigEndian(buf, 8 + data.Length, Crc(buf, 4, 4 + data.Length));
            s.Write(buf);
        }

        static void BigEndian(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        static uint Crc(byte[] b, int offset, int count)
        {
            var c = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++) c = CrcTable[(c ^ b[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        // ---- PDF: one A4 page of text, with a correct cross-reference table ----

        public static byte[] Pdf(string title, string[] lines)
        {
            static string Esc(string s) => new string((s ?? "").Select(ch => ch < 128 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var text = new StringBuilder("BT /F1 18 Tf 56 780 Td (" + Esc(title) + ") Tj /F1 11 Tf");
            foreach (var l in lines) text.Append(" 0 -20 Td (" + Esc(l) + ") Tj");
            text.Append(" ET");
            var content = text.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                offsets[i] = sb.Length;
                sb.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = sb.Length;
            sb.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        // ---- Office Open XML packages ----

        static byte[] Zip(params (string Name, string Text)[] parts)
        {
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var (name, body) in parts)
                {
                    using var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                    w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + body);
                }
            return ms.ToArray();
        }

        const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string PkgRel = "http://schemas.openxmlformats.org/package/2006/relationships";
        static string X(string s) => SecurityElement.Escape(s ?? "");

        static string Rels(params (string Id, string Type, string Target)[] rels) =>
            "<Relationships xmlns=\"" + PkgRel + "\">" + string.Concat(rels.Select(r => $"<Relationship Id=\"{r.Id}\" Type=\"{Rel}/{r.Type}\" Target=\"{r.Target}\"/>")) + "</Relationships>";

        public static byte[] Xlsx(string title, string[] lines)
        {
            var rows = new[] { title }.Concat(lines).Select((l, i) => $"<row r=\"{i + 1}\"><c r=\"A{i + 1}\" t=\"inlineStr\"><is><t>{X(l)}</t></is></c></row>");
            return Zip(
                ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                ("_rels/.rels", Rels(("rId1", "officeDocument", "xl/workbook.xml"))),
                ("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + Rel + "\"><sheets><sheet name=\"Export\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", Rels(("rId1", "worksheet", "worksheets/sheet1.xml"))),
                ("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows) + "</sheetData></worksheet>"));
        }

        public static byte[] Pptx(string title, string[] lines)
        {
            const string A = "http://schemas.openxmlformats.org/drawingml/2006/main", P = "http://schemas.openxmlformats.org/presentationml/2006/main";
            var ns = $"xmlns:a=\"{A}\" xmlns:r=\"{Rel}\" xmlns:p=\"{P}\"";
            const string emptyTree = "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>";
            var paragraphs = string.Concat(new[] { title }.Concat(lines).Select(l => $"<a:p><a:r><a:rPr lang=\"en-US\"/><a:t>{X(l)}</a:t></a:r></a:p>"));
            var slide = $"<p:sld {ns}><p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>" +
                        "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr><p:spPr><a:xfrm><a:off x=\"457200\" y=\"457200\"/><a:ext cx=\"8229600\" cy=\"4572000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
                        "<p:txBody><a:bodyPr/><a:lstStyle/>" + paragraphs + "</p:txBody></p:sp></p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";
            string Fill(string c) => $"<a:solidFill><a:srgbClr val=\"{c}\"/></a:solidFill>";
            var colors = new[] { ("dk1", "000000"), ("lt1", "FFFFFF"), ("dk2", "1F497D"), ("lt2", "EEECE1"), ("accent1", "4F81BD"), ("accent2", "C0504D"), ("accent3", "9BBB59"), ("accent4", "8064A2"), ("accent5", "4BACC6"), ("accent6", "F79646"), ("hlink", "0000FF"), ("folHlink", "800080") };
            var theme = $"<a:theme xmlns:a=\"{A}\" name=\"Stand-in\"><a:themeElements><a:clrScheme name=\"Stand-in\">" + string.Concat(colors.Select(c => $"<a:{c.Item1}><a:srgbClr val=\"{c.Item2}\"/></a:{c.Item1}>")) + "</a:clrScheme>" +
                        "<a:fontScheme name=\"Stand-in\"><a:majorFont><a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont><a:minorFont><a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
                        "<a:fmtScheme name=\"Stand-in\"><a:fillStyleLst>" + Fill("FFFFFF") + Fill("DDDDDD") + Fill("BBBBBB") + "</a:fillStyleLst><a:lnStyleLst>" +
                        string.Concat(Enumerable.Repeat("<a:ln w=\"9525\">" + Fill("000000") + "</a:ln>", 3)) + "</a:lnStyleLst><a:effectStyleLst>" +
                        string.Concat(Enumerable.Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>", 3)) + "</a:effectStyleLst><a:bgFillStyleLst>" + Fill("FFFFFF") + Fill("EEEEEE") + Fill("DDDDDD") +
                        "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";
            const string ct = "application/vnd.openxmlformats-officedocument.presentationml.";
            return Zip(
                ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    $"<Override PartName=\"/ppt/presentation.xml\" ContentType=\"{ct}presentation.main+xml\"/><Override PartName=\"/ppt/slides/slide1.xml\" ContentType=\"{ct}slide+xml\"/>" +
                    $"<Override PartName=\"/ppt/slideLayouts/slideLayout1.xml\" ContentType=\"{ct}slideLayout+xml\"/><Override PartName=\"/ppt/slideMasters/slideMaster1.xml\" ContentType=\"{ct}slideMaster+xml\"/>" +
                    "<Override PartName=\"/ppt/theme/theme1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.theme+xml\"/></Types>"),
                ("_rels/.rels", Rels(("rId1", "officeDocument", "ppt/presentation.xml"))),
                ("ppt/presentation.xml", $"<p:presentation {ns}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst><p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/></p:sldIdLst>" +
                    "<p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>"),
                ("ppt/_rels/presentation.xml.rels", Rels(("rId1", "slideMaster", "slideMasters/slideMaster1.xml"), ("rId2", "slide", "slides/slide1.xml"), ("rId3", "theme", "theme/theme1.xml"))),
                ("ppt/slides/slide1.xml", slide),
                ("ppt/slides/_rels/slide1.xml.rels", Rels(("rId1", "slideLayout", "../slideLayouts/slideLayout1.xml"))),
                ("ppt/slideLayouts/slideLayout1.xml", $"<p:sldLayout {ns} type=\"blank\">{emptyTree}<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>"),
                ("ppt/slideLayouts/_rels/slideLayout1.xml.rels", Rels(("rId1", "slideMaster", "../slideMasters/slideMaster1.xml"))),
                ("ppt/slideMasters/slideMaster1.xml", $"<p:sldMaster {ns}>{emptyTree}<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
                    "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>"),
                ("ppt/slideMasters/_rels/slideMaster1.xml.rels", Rels(("rId1", "slideLayout", "../slideLayouts/slideLayout1.xml"), ("rId2", "theme", "../theme/theme1.xml"))),
                ("ppt/theme/theme1.xml", theme));
        }

        // ---- COLLADA 1.4.1: a unit cube ----

        public static byte[] Dae(string title)
        {
            const string pos = "-0.5 -0.5 -0.5 0.5 -0.5 -0.5 0.5 0.5 -0.5 -0.5 0.5 -0.5 -0.5 -0.5 0.5 0.5 -0.5 0.5 0.5 0.5 0.5 -0.5 0.5 0.5";
            const string tris = "0 2 1 0 3 2 4 5 6 4 6 7 0 1 5 0 5 4 2 3 7 2 7 6 1 2 6 1 6 5 3 0 4 3 4 7";
            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">" +
                      "<asset><contributor><authoring_tool>LORREDOR API stand-in</authoring_tool><comments>" + X(title) + "</comments></contributor>" +
                      $"<created>{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}</created><modified>{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}</modified><unit name=\"meter\" meter=\"1\"/><up_axis>Y_UP</up_axis></asset>" +
                      "<library_geometries><geometry id=\"box\" name=\"box\"><mesh><source id=\"box-pos\"><float_array id=\"box-pos-array\" count=\"24\">" + pos + "</float_array>" +
                      "<technique_common><accessor source=\"#box-pos-array\" count=\"8\" stride=\"3\"><param name=\"X\" type=\"float\"/><param name=\"Y\" type=\"float\"/><param name=\"Z\" type=\"float\"/></accessor></technique_common></source>" +
                      "<vertices id=\"box-vtx\"><input semantic=\"POSITION\" source=\"#box-pos\"/></vertices><triangles count=\"12\"><input semantic=\"VERTEX\" source=\"#box-vtx\" offset=\"0\"/><p>" + tris + "</p></triangles></mesh></geometry></library_geometries>" +
                      "<library_visual_scenes><visual_scene id=\"scene\"><node id=\"box-node\" name=\"box\"><instance_geometry url=\"#box\"/></node></visual_scene></library_visual_scenes>" +
                      "<scene><instance_visual_scene url=\"#scene\"/></scene></COLLADA>\n";
            return Encoding.UTF8.GetBytes(xml);
        }
    }
}
