using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// The portal's gofile list. Each element inside the document element is one gofile; its child
	/// elements, named after MyValdaroGofileDTO's fields (title, description, name, fileID, link,
	/// size, date, owner, displayName, groupName), hold the values. A missing text field reads as
	/// "". The list is read here, so a value that does not convert is an XmlException here, which
	/// MyValdaRo reports as a data error.
	/// </summary>
	public class MyValdaroXMLDataSource : IMyValdaroDataSource {

		List<IMyValdaroGofileDTO> _gofiles = new List<IMyValdaroGofileDTO>();

		public MyValdaroXMLDataSource(XPathDocument document) {
			foreach (XPathNavigator record in document.CreateNavigator().Select("/*/*")) {
				try {
					_gofiles.Add(new MyValdaroGofileDTO(
						Field(record, "title"),
						Field(record, "description"),
						Field(record, "name"),
						XmlConvert.ToInt64(Field(record, "fileID")),
						Field(record, "link"),
						XmlConvert.ToInt64(Field(record, "size")),
						DateTime.Parse(Field(record, "date"), CultureInfo.InvariantCulture),
						Field(record, "owner"),
						Field(record, "displayName"),
						Field(record, "groupName")));
				}
				catch (Exception e) when (e is FormatException || e is OverflowException) {
					throw new XmlException(e.Message, e);
				}
			}
		}

		public IEnumerable<IMyValdaroGofileDTO> Gofiles {
			get {
				return _gofiles;
			}
		}

		/// <summary>
		/// The text of the element's child element of that name, or "" when there is none.
		/// </summary>
		internal static string Field(XPathNavigator element, string name) {
			XPathNavigator field = element.SelectSingleNode(name);
			return field != null ? field.Value : "";
		}
	}
}
