/*
 * Paints grid cells holding an IPv4 address, an IPv4 address with a CIDR prefix, an IPv4 range, or
 * comma-separated IPv6 addresses, padding each segment to a width that depends on its length.
 * OptimumCellWidth and DrawCenterArea both pass the cell text through ConvertStringToIPAddress.
 * That method returns null unless the cell's editor is a StringCellEditor or an
 * IPAddressCellEditor, and otherwise picks the IPv4 or IPv6 formatter by whether the text has a
 * colon. The formatters return text with unexpected characters or separators as typed, so such
 * text is measured and drawn unchanged.
 */
using System;
using Siemens.Automation.UI.Controls.Grid;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Globalization;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    public class CidrAndRangeIPAddressCellPainter : CellPainter
    {
        /// <summary>
        /// The result is the measured width of the formatted text plus the base painter's width. It
        /// is -1 when there is nothing to show, such as an empty cell or a cell whose editor is of
        /// neither accepted kind.
        /// </summary>
        protected override int OptimumCellWidth
        {
            get
            {
                string cellText = (PainterCellData != null) ? PainterCellData.ToString() : String.Empty;
                cellText = ConvertStringToIPAddress(cellText);
                if (!String.IsNullOrEmpty(cellText))
                {
                    int width = 0;
                    using (System.Drawing.Graphics painterGraphics = AssociatedGrid.CreateGraphics())
                    {
                        width = MeasureDisplayStringWidth(painterGraphics, cellText, Font);
                    }

                    return width + base.OptimumCellWidth;
                }
                return -1;
            }
        }
        /// <summary>
        /// Draws only when the center area is shown and the formatted text is non-empty; CellTip
        /// then takes the decorator's ShowCellTip value.
        /// </summary>
        protected override void DrawCenterArea()
        {
            if (ShowCenterArea)
            {
                string cellText = (PainterCellData != null) ? PainterCellData.ToString() : String.Empty;
                if (!String.IsNullOrEmpty(cellText))
                {
                    cellText = ConvertStringToIPAddress(cellText);
                    if (!String.IsNullOrEmpty(cellText))
                    {
                        StringDecorator decorator = DecoratorFactory.Instance.CreateStringDecorator(this, cellText);
                        decorator.DrawOperation();
                        CellTip = decorator.ShowCellTip;
                    }
                }
            }
        }
        private string ConvertStringToIPAddress(string cellText)
        {
            if (String.IsNullOrEmpty(cellText))
                return null;

            var editor = AssociatedCell.Editor;
            if (!(editor is StringCellEditor) && !(editor is IPAddressCellEditor))
                return null;

            if (!cellText.Contains(":"))  //ipv4
            {
                return GetFormattedStringForIPv4Editor(cellText);
            }
            return GetFormattedStringForIPv6Editor(cellText);
        }

        private string GetFormattedStringForNormalEditor(string cellText)
        {
            string[] cellTextParts;
            StringBuilder strBuilder = new StringBuilder();

            cellTextParts = cellText.Split(new char[] { ':' });
            if (cellTextParts == null || cellTextParts.Length != 8)
                return null;

            ValidateValueForNormalEditor(ref cellTextParts);
            for (int iterator = 0; iterator < cellTextParts.Length; iterator++)
            {
                string strText = String.Empty;
                if (iterator != 0)
                {
                    strText = cellTextParts[iterator].PadRight((7 + GetIPv4CharacterBuffer(cellTextParts[iterator])), ' ');
                    if (iterator == cellTextParts.Length - 1)
                    {
                        strBuilder.Append("  " + strText + "");
                    }
                    else
                    {
                        strBuilder.Append("  " + strText + " :");
                    } 
                }
                else
                {
                    strText = cellTextParts[iterator].PadRight((9 + GetIPv4CharacterBuffer(cellTextParts[iterator])), ' ');
                    strBuilder.Append(strText + ":");
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Extra padding for an IPv4 part: 3 for 1 digit, 2 for 2, 1 for 3, and 0 for any other
        /// length. Callers add a base of 4 (5 for the first part), so '1' pads to 7 characters and
        /// '192' to 5, or to 8 and 6 in first place.
        /// </summary>
        private int GetIPv4CharacterBuffer(string characterString)
        {
            int characterBuffer = 0;

            if (characterString.Length == 1)
            {
                characterBuffer = 3;
            }
            else if (characterString.Length == 2)
            {
                characterBuffer = 2;
            }
            else if (characterString.Length == 3)
            {
                characterBuffer = 1;
            }
            return characterBuffer;
        }

        /// <summary>
        /// The IPv6 equivalent: groups of 1 to 4 characters get 4, 3, 2 or 1. With the base of 4,
        /// 'A' pads to 8 characters and 'FE80' to 5, and a longer group is left as is.
        /// </summary>
        private int GetIPv6CharacterBuffer(string characterString)
        {
            int characterBuffer = 0;

            if (characterString.Length == 1)
            {
                characterBuffer = 4;
            }
            else if (characterString.Length == 2)
            {
                characterBuffer = 3;
            }
            else if (characterString.Length == 3)
            {
                characterBuffer = 2;
            }
            else if (characterString.Length == 4)
            {
                characterBuffer = 1;
            }
            return characterBuffer;
        }

        private void ValidateValueForNormalEditor(ref string[] partStrings)
        {
            for (int iterator = 0; iterator < partStrings.Length; iterator++)
            {
                //The  valid Ipv6 value is between 0 to FFFF
                if ((Int32.Parse(partStrings[iterator], NumberStyles.HexNumber)) > 65535)
                {
                    partStrings[iterator] = "FFFF";
                }
                else if((Int32.Parse(partStrings[iterator], NumberStyles.HexNumber)) < 0)
                {
                   partStrings[iterator] = "0";
                }
            }
        }

        /// <summary>
        /// Returns true at the first character not in the accepted set; an empty string gives
        /// false. The match is case-sensitive, which is why the IPv6 caller lists hex letters in
        /// both cases.
        /// </summary>
        private bool containsInvalidChars(string cellText, string cArrAcceptChars)
        {
            IEnumerator enumerator = cellText.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current != null)
                {
                    if (!cArrAcceptChars.Contains(enumerator.Current.ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Formats IPv6 text, possibly several addresses separated by commas, each with an optional
        /// '/' part. Text with a character other than hex digits, ':', '/', ',' and space, or with
        /// more than one slash across all addresses, is returned as typed.
        /// </summary>
        private string GetFormattedStringForIPv6Editor(string cellText)
        {
            string[] cellTextParts;
            int index;
            StringBuilder strBuilder = new StringBuilder();
            int nSlashCount = 0;
            if (containsInvalidChars(cellText, "0123456789aAbBcCdDeEfF:/, "))
            {
                return cellText;
            }

            for (index = 0; index < cellText.Length; index++)
            {
                if (cellText[index].ToString().Equals("/"))
                {
                    nSlashCount++;
                }
            }
            if (nSlashCount > 1)
            {
                return cellText;
            }

            // Each comma-separated part is formatted on its own and the parts are rejoined with ',
            // '. A space typed after a comma is dropped because spaces are skipped while scanning.
            cellTextParts = cellText.Split(new char[] { ',' });
            if (cellTextParts.Length == 0)
            {
                return cellText;
            }
            for (int i = 0; i < cellTextParts.Length; i++)
            {
                string cellTextToProcess = cellTextParts[i];
                bool bIsCIDR = false;
                bool bSpecialCharAppender = false;
                string specialChar = "";
                IEnumerator enumerator = cellTextToProcess.GetEnumerator();
                // Makes one pass over the part. A run of hex digits is read by the default branch
                // from this same enumerator, so the ':' or '/' that ends the run is consumed there
                // and appended after the group as ' :  ' or ' /  '.
                while (enumerator.MoveNext())
                {
                    bSpecialCharAppender = false;
                    if (enumerator.Current != null)
                    {
                        switch (enumerator.Current.ToString())
                        {
                            // Reached only for a ':' with no group before it since the last
                            // separator, such as the second colon of '::' or a leading colon, so
                            // no space is added in front.
                            case ":":
                                {
                                    strBuilder.Append(enumerator.Current.ToString() + "  ");
                                    specialChar = ":  ";
                                }
                                break;

                            // Likewise, this handles a '/' with no group before it since the last
                            // separator, as in '::/64'.
                            case "/":
                                {
                                    strBuilder.Append(enumerator.Current.ToString() + "  ");
                                    specialChar = "/  ";
                                    bIsCIDR = true;
                                }
                                break;

                            // Spaces are dropped here because the output supplies its own spacing.
                            case " ":
                                break;

                            // Collects a group in upper case until a ':', a '/' or the end of the
                            // part. For 'fe80::1', 'fe80' stops at the first colon and gives 'FE80
                            // ' plus ' :  '. The second colon hits the colon case and adds ':  ',
                            // and '1' runs to the end padded to 8, giving 'FE80  :  :  1       '.
                            default:
                                {
                                    StringBuilder tempBuilder = new StringBuilder();
                                    while (true)
                                    {
                                        if (enumerator.Current.ToString() == "/" || enumerator.Current.ToString() == ":")
                                        {
                                            bSpecialCharAppender = true;
                                            specialChar = " " + enumerator.Current.ToString() + "  ";
                                            break;
                                        }
                                        if (enumerator.Current.ToString() != " ")
                                        {
                                            //While parsing, ignoring any spaces in between.
                                            tempBuilder.Append(enumerator.Current.ToString().ToUpper(System.Globalization.CultureInfo.CurrentCulture));
                                        }
                                        // When the part ends, no separator is pending, so nothing
                                        // is appended after the last group.
                                        if (!enumerator.MoveNext())
                                        {
                                            break;
                                        }
                                    }
                                    string finalString = tempBuilder.ToString();
                                    // The padded width is 4 plus the GetIPv6CharacterBuffer value,
                                    // which is 5 to 8 characters for groups of 1 to 4.
                                    strBuilder.Append(finalString.PadRight((4 + GetIPv6CharacterBuffer(finalString)), ' '));
                                }
                                break;
                        }
                        if (bSpecialCharAppender)
                        {
                            strBuilder.Append(specialChar);
                        }
                    }
                }
                // The separator goes only between parts, never after the last one.
                if ((i + 1) < cellTextParts.Length)
                {
                    strBuilder.Append(", ");
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Formats IPv4 text in three shapes chosen by the piece count after splitting: 4 pieces
        /// for a plain address, 5 for an address with a '/' prefix, and 8 for a range
        /// 'a.b.c.d-e.f.g.h'. Only the prefix value is changed; octets appear as typed.
        /// </summary>
        private string GetFormattedStringForIPv4Editor(string cellText)
        {
            string[] cellTextParts;
            StringBuilder strBuilder = new StringBuilder();

            // Only digits, '.', '-', '/' and space pass; any other character, letters included,
            // returns the text as typed.
            if (containsInvalidChars(cellText, "0123456789.-/ "))
            {
                return cellText;
            }

            // check the additional "CIDR Mask" edititng section
            int nSlashCount = 0; // just one slash(/) for CIDR mask
            int nDashCount = 0; // just one dash(-) for Range Mask
            // More than one slash, more than one dash, or one of each returns the text unchanged,
            // so the prefix and range forms never mix.
            for (int index = 0; index < cellText.Length; index++)
            {
                if (cellText[index].ToString().Equals("/"))
                {
                    nSlashCount++;
                }
                if (cellText[index].ToString().Equals("-"))
                {
                    nDashCount++;
                }
            }
            if (nSlashCount > 1 || nDashCount > 1 || (nSlashCount > 0 && nDashCount > 0))
            {
                return cellText;
            }
            
            cellTextParts = cellText.Split(new char[] { '.', '/', '-', ' ' });
            if (cellTextParts == null)
            {
                return null;
            }

            switch (cellTextParts.Length)
            {
                //for Normal IPV4 Address: such as 192.168.0.0
                case 4:
                        {
                            if (!cellText.Contains("/") && !cellText.Contains("-"))
                            {
                                for (int iterator = 0; iterator < cellTextParts.Length; iterator++)
                                {
                                    string strText = String.Empty;
                                    if (iterator != 0)
                                    {
                                        strText = cellTextParts[iterator].PadRight(4 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                        if (iterator == cellTextParts.Length - 1)
                                        {
                                            strBuilder.Append("  " + strText + "");
                                        }
                                        else
                                        {
                                            strBuilder.Append("  " + strText + " .");
                                        }
                                    }
                                    else
                                    {
                                        strText = cellTextParts[iterator].PadRight(5 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                        strBuilder.Append(strText + ".");
                                    }
                                }
                                break;
                            }
                            else
                            {
                                return cellText;
                            }
                        }

                //for IPv4 Address with CIDR Mask IPV4-B-4-203.0.113.0 /24
                case 5:
                        {
                            if (cellText.Contains("/") && !cellText.Contains("-"))
                            {
                                for (int iterator = 0; iterator < 4; iterator++)
                                {
                                    string strText = String.Empty;
                                    if (iterator != 0)
                                    {
                                        strText = cellTextParts[iterator].PadRight(4 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                        if (iterator == 3)
                                        {
                                            strBuilder.Append("  " + strText + "");
                                        }
                                        else
                                        {
                                            if (iterator != cellTextParts.Length)
                                            {
                                                strBuilder.Append("  " + strText + " .");
                                            } 
                                        }
                                    }
                                    else
                                    {
                                        strText = cellTextParts[iterator].PadRight(5 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                        strBuilder.Append(strText + ".");
                                    }
                                }
                                if (!String.IsNullOrEmpty(cellTextParts[4]))
                                {
                                    strBuilder.Append(" /   ");
                                    // The prefix is clamped to at most 32. Only digits reach here, so
                                    // a run past the unsigned 32-bit range is clamped as well, and a
                                    // negative value cannot occur.
                                    ValidateValueForCidrIPv4(ref cellTextParts[4]);
                                    strBuilder.Append(cellTextParts[4]);
                                }
                                break;
                            }
                            else
                            {
                                return cellText;
                            }
                        }

                //for IPv4 Address with range mask IPV4-B-6-203.0.113.0 - 203.0.113.255
                case 8:
                    {
                        // Eight pieces with a dash form a range: pieces 0 to 3 are the start
                        // address and 4 to 7 the end, each laid out like a plain address and
                        // joined by ' -   '.
                        if (!cellText.Contains("/") && cellText.Contains("-"))
                        {
                            for (int iterator = 0; iterator < 4; iterator++)
                            {
                                string strText = String.Empty;
                                if (iterator != 0)
                                {
                                    strText = cellTextParts[iterator].PadRight(4 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                    if (iterator == 3)
                                    {
                                        strBuilder.Append("  " + strText + "");
                                    }
                                    else
                                    {
                                        strBuilder.Append("  " + strText + " .");
                                    }
                                }
                                else
                                {
                                    strText = cellTextParts[iterator].PadRight(5 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                    strBuilder.Append(strText + ".");
                                }
                            }
                            strBuilder.Append(" -   ");
                            for (int iterator = 4; iterator < 8; iterator++)
                            {
                                string strText = String.Empty;
                                if (iterator != 4)
                                {
                                    strText = cellTextParts[iterator].PadRight(4 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                    if (iterator == 7)
                                    {
                                        strBuilder.Append("  " + strText + "");
                                    }
                                    else
                                    {
                                        strBuilder.Append("  " + strText + " .");
                                    }
                                }
                                else
                                {
                                    strText = cellTextParts[iterator].PadRight(5 + GetIPv4CharacterBuffer(cellTextParts[iterator]), ' ');
                                    strBuilder.Append(strText + ".");
                                }
                            }
                            break;
                        }
                        else
                        {
                            return cellText;
                        }
                    }
                // Any other count, such as 3 for '10.0.0', returns the text as typed.
                default:
                    return cellText;
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// A prefix that parses to 0 through 32 is kept exactly as typed, so '024' stays '024'.
        /// '40' and '4294967296' both become '32'.
        /// </summary>
        private void ValidateValueForCidrIPv4(ref string partStrings)
        {
            uint prefix;
            bool parsed = UInt32.TryParse(partStrings, out prefix);
            if (parsed && prefix < 0)
            {
                partStrings = "0";
            }
            else if (!parsed || prefix > 32)
            {
                partStrings = "32";
            }
        }

        private void ValidateValueForCidrIPv6(ref string partStrings)
        {
            if ((UInt32.Parse(partStrings)) < 0)
            {
                partStrings = "0";
            }
            else if ((UInt32.Parse(partStrings)) > 64)
            {
                partStrings = "64";
            }
        }

        private void ValidateValueForIPv4Editor(ref string[] partStrings, int startIndex = 0, int endIndex = 0)
        {
            int iterator = startIndex;
            int nEndIndexVal = 0;
            nEndIndexVal = (endIndex > 0) ? endIndex : partStrings.Length;
            for (; iterator < nEndIndexVal; iterator++)
            {
               
                if ((UInt32.Parse(partStrings[iterator])) < 0)
                {
                    partStrings[iterator] = "0";
                }
                else if ((UInt32.Parse(partStrings[iterator])) > 255)
                {
                    partStrings[iterator] = "255";
                }
            }                
        }
    }
}
