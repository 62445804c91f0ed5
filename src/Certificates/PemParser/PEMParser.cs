/*
 * Splits PEM text into blocks. The text is cut at each END marker, the BEGIN label in each piece
 * gives the type, and the END line is appended again to rebuild the piece for a SinglePem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.PemParser
{
	internal class PemParser
	{

		/// <summary>
		/// The label may contain non-whitespace characters, quotes and spaces but no line breaks,
		/// and group 1 captures it.
		/// </summary>
		private readonly String m_BeginIdent = "-----BEGIN ([\\S\" \"]*)-----";
		private readonly String m_EndIdent = "-----END [\\S\" \"]*-----";
		private readonly String m_EndTemplate = "{0}-----END {1}-----";

		/// <summary>
		/// Constructor.
		/// </summary>
		public PemParser()
		{
		}

		/// <summary>
		/// Parses the encoded PEM byteArray.
		/// </summary>
		public IList<SinglePem> ParsePem(byte[] byteArray)
		{
			// Null or empty input throws. The bytes are read as UTF-8.
			if (byteArray == null || byteArray.Length == 0)
				throw new ArgumentException("Null or empty!", "byteArray");

			string pemToParse = System.Text.Encoding.UTF8.GetString(byteArray);

			return ParsePem(pemToParse);
		}

		public List<SinglePem> ParsePem(String pemToParse)
		{
			List<SinglePem> parseElements = new List<SinglePem>();

			foreach (String part in Regex.Split(pemToParse, m_EndIdent))
			{
				Match beginIdent = Regex.Match(part, m_BeginIdent);
				if (beginIdent.Groups.Count == 2)
				{
					String type = beginIdent.Groups[1].Value;
					// Example: the piece "-----BEGIN CERTIFICATE-----\nABC\n" with type
					// CERTIFICATE becomes that piece followed by "-----END CERTIFICATE-----".
					String content = String.Format(m_EndTemplate, part, type);

					parseElements.Add(new SinglePem(content, type));
				}
			}

			return parseElements;
		}
	}
}
