/*
 * Holds the text and label of one PEM block. RawData turns the text back into UTF-8 bytes and
 * builds a new array on each call.
 */
using System;
using System.Text;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.PemParser
{
	internal class SinglePem
	{
		private String m_Type;
		private String m_Content;


		public String Content
		{
			get { return m_Content; }
		}


		public String Type
		{
			get { return m_Type; }
		}


		public SinglePem(String content, String type)
		{
			m_Content = content;
			m_Type = type;
		}


		public byte[] RawData()
		{
			return System.Text.Encoding.UTF8.GetBytes(m_Content);
		}
	}
}
