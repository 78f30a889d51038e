/*
 * Turns a ShowSettings into one pipe-separated line of text and back again, using the invariant
 * culture so the text reads the same under every locale. Encode always writes the "2" format with
 * nine fields. TryDecode accepts that format and an older seven-field "1" form that lacks the last
 * two fields. Both directions reject settings whose Valid is false.
 */
namespace EvbeZo
{
    internal static class CarvingCodec
    {
        internal static string Encode(ShowSettings plan)
        {
            // Throwing here keeps Encode from producing text that TryDecode would later refuse.
            if (plan == null || !plan.Valid)
            {
                throw new System.ArgumentException("Invalid launcher carving");
            }
            return string.Join(
                "|",
                "2",
                plan.Rune.ToString(System.Globalization.CultureInfo.InvariantCulture),
                plan.Shots.ToString(System.Globalization.CultureInfo.InvariantCulture),
                plan.Pattern.ToString(System.Globalization.CultureInfo.InvariantCulture),
                plan.Delay.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                plan.Interval.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                plan.Fuse.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                plan.Spread.ToString(System.Globalization.CultureInfo.InvariantCulture),
                plan.Preset.ToString(System.Globalization.CultureInfo.InvariantCulture)
            );
        }

        internal static bool TryDecode(string text, out ShowSettings plan)
        {
            plan = null;
            // Null, empty or over-256-character text fails before any splitting.
            if (string.IsNullOrEmpty(text) || text.Length > 256)
            {
                return false;
            }
            string[] parts = text.Split('|');
            bool version1 = parts.Length == 7 && parts[0] == "1";
            if (!version1 && (parts.Length != 9 || parts[0] != "2"))
            {
                return false;
            }
            ShowSettings decoded = new ShowSettings();
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            // The chain stops at the first field that does not parse. For version 1, Spread and
            // Preset keep whatever a new ShowSettings gives them, and Valid is checked last, on
            // the whole object.
            if (!int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, culture, out decoded.Rune)
                || !int.TryParse(parts[2], System.Globalization.NumberStyles.Integer, culture, out decoded.Shots)
                || !int.TryParse(parts[3], System.Globalization.NumberStyles.Integer, culture, out decoded.Pattern)
                || !float.TryParse(parts[4], System.Globalization.NumberStyles.Float, culture, out decoded.Delay)
                || !float.TryParse(parts[5], System.Globalization.NumberStyles.Float, culture, out decoded.Interval)
                || !float.TryParse(parts[6], System.Globalization.NumberStyles.Float, culture, out decoded.Fuse)
                || (!version1 && (!int.TryParse(parts[7], System.Globalization.NumberStyles.Integer, culture, out decoded.Spread)
                    || !int.TryParse(parts[8], System.Globalization.NumberStyles.Integer, culture, out decoded.Preset)))
                || !decoded.Valid)
            {
                return false;
            }
            // plan stays null on every false return and is set only after all checks pass.
            plan = decoded;
            return true;
        }
    }
}
