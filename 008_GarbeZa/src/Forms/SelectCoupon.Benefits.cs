/*
 * Serializable shapes for the benefits list fed to the XSLT and for the name and value rows of the
 * client pane.
 */
using EZdb;
using EZMisc;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarbeZa.Forms
{
	[Serializable]
	public class Benefits
	{
		public List<XslItem> Items
		{
			get;
			set;
		}
	}

	[Serializable]
	public class BenefitClient
	{
		public List<ClientRow> Rows
		{
			get;
			set;
		}
	}

	[Serializable]
	public class ClientRow
	{
		public string Name
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}
	}
}
