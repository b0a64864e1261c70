/*
 * Stand-in for a Lotus Notes document and its parts (items, MIME entities with their headers and
 * content, rich text items with embedded files). Save appends the document to its database's text
 * file as a record: "Document <id>", one indented line or block a part, then "End".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Domino
{
    internal class NotesDocumentClass : NotesDocument
    {
        private readonly NotesDatabaseClass database;
        private readonly List<Part> parts = new List<Part>();

        internal NotesDocumentClass(NotesDatabaseClass database)
        {
            this.database = database;
        }

        public string UniversalID { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public NotesItem ReplaceItemValue(string pName, object Value)
        {
            // Every value is kept as one string, with a DateTime in the sortable "s" form, whereas
            // Notes keeps typed item values such as numbers, date-times and multi-value lists.
            NotesItemClass item = new NotesItemClass(pName, Value is DateTime ? ((DateTime)Value).ToString("s") : Convert.ToString(Value, CultureInfo.InvariantCulture));
            int index = parts.FindIndex(p => p is NotesItemClass && p.Name == pName);
            if (index < 0)
            {
                parts.Add(item);
            }
            else
            {
                parts[index] = item;
            }
            return item;
        }

        public NotesMIMEEntity CreateMIMEEntity(string pName = "Body")
        {
            NotesMIMEEntityClass entity = new NotesMIMEEntityClass(pName);
            parts.Add(entity);
            return entity;
        }

        public NotesRichTextItem CreateRichTextItem(string pName)
        {
            NotesRichTextItemClass item = new NotesRichTextItemClass(pName);
            parts.Add(item);
            return item;
        }

        /// <summary>
        /// bForce and bMakeresponse are ignored and true is always returned. Each call appends a
        /// new record, so saving twice writes the document twice, whereas Notes updates the one
        /// stored document.
        /// </summary>
        public bool Save(bool bForce, bool bMakeresponse, bool bMarkread = false)
        {
            StringBuilder record = new StringBuilder("Document " + UniversalID + Environment.NewLine);
            foreach (Part part in parts)
            {
                part.Write(record);
            }
            database.Append(record.Append("End" + Environment.NewLine).ToString());
            return true;
        }

        public void PutInFolder(string pName, bool bCreateonfail = true)
        {
            database.Append("Folder " + pName + ": " + UniversalID + Environment.NewLine);
        }
    }

    internal abstract class Part
    {
        protected Part(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal abstract void Write(StringBuilder record);
    }

    internal class NotesItemClass : Part, NotesItem
    {
        private readonly string value;

        internal NotesItemClass(string name, string value)
            : base(name)
        {
            this.value = value;
        }

        internal override void Write(StringBuilder record)
        {
            record.Append("  Item " + Name + ": " + value + Environment.NewLine);
        }
    }

    internal class NotesMIMEEntityClass : Part, NotesMIMEEntity
    {
        private readonly List<NotesMIMEHeaderClass> headers = new List<NotesMIMEHeaderClass>();
        private string contentType;
        private string content;

        internal NotesMIMEEntityClass(string name)
            : base(name)
        {
        }

        public NotesMIMEHeader CreateHeader(string pHeaderName)
        {
            NotesMIMEHeaderClass header = new NotesMIMEHeaderClass(pHeaderName);
            headers.Add(header);
            return header;
        }

        /// <summary>
        /// The encoding argument is ignored and the text is kept as given, whereas Notes stores the
        /// content in the encoding that lEncoding names.
        /// </summary>
        public void SetContentFromText(NotesStream pStream, string pContentType, MIME_ENCODING lEncoding)
        {
            contentType = pContentType;
            content = ((NotesStreamClass)pStream).Text;
        }

        internal override void Write(StringBuilder record)
        {
            record.Append("  MIME " + Name + Environment.NewLine);
            foreach (NotesMIMEHeaderClass header in headers)
            {
                record.Append("    Header " + header.Name + ": " + header.Value + Environment.NewLine);
            }
            if (contentType != null)
            {
                record.Append("    Content " + contentType + Environment.NewLine);
                foreach (string line in content.Split('\n'))
                {
                    record.Append("      " + line.TrimEnd('\r') + Environment.NewLine);
                }
            }
        }
    }

    internal class NotesMIMEHeaderClass : NotesMIMEHeader
    {
        internal NotesMIMEHeaderClass(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal string Value { get; private set; } = "";

        public bool SetHeaderVal(string pHeaderValue)
        {
            Value = pHeaderValue;
            return true;
        }
    }

    internal class NotesRichTextItemClass : Part, NotesRichTextItem
    {
        private readonly List<string> files = new List<string>();

        internal NotesRichTextItemClass(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Reads the file at once, as the server copies it into the document.
        /// </summary>
        public NotesEmbeddedObject EmbedObject(EMBED_TYPE lType, string pClass, string pSource, string pName = "")
        {
            // Only the file's name and byte count are kept, not its bytes, whereas Notes stores
            // the file itself in the document.
            files.Add(Path.GetFileName(pSource) + " " + File.ReadAllBytes(pSource).Length + " bytes");
            return new NotesEmbeddedObjectClass();
        }

        internal override void Write(StringBuilder record)
        {
            record.Append("  RichText " + Name + Environment.NewLine);
            foreach (string file in files)
            {
                record.Append("    File " + file + Environment.NewLine);
            }
        }
    }

    internal class NotesEmbeddedObjectClass : NotesEmbeddedObject
    {
    }
}
