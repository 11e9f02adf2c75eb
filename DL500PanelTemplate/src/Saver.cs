/*
 * Exports the rows that belong to one panel as an XML document, with one record element per row
 * and one field element per column. Save takes each record description from Program.GetRecords and
 * asks SelectPanelRecords for a query that limits that table to the panel. SaveReadData runs the
 * query on the shared command and streams the rows through the shared XmlWriter. Save closes the
 * writer, so each instance can save only once.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace DL500.Panel.Template
{
  enum BuildInReferenceType
  {
    System,
    Panel
  }

  /// <summary>
  /// Owns the DbCommand created from the session; Dispose releases only that command, because Save
  /// has already closed the writer.
  /// </summary>
  sealed class Saver : IDisposable
  {
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// CloseOutput is false, so closing the XmlWriter in Save leaves the caller's TextWriter open.
    /// </summary>
    internal Saver(DbConnection databaseSession, int panel, TextWriter output)
    {
      command = databaseSession.CreateCommand();
      this.panel = panel;
      var writerSettings = new XmlWriterSettings();
      writerSettings.Indent = true;
      writerSettings.IndentChars = "\t";
      writerSettings.CloseOutput = false;
      writer = XmlWriter.Create(output, writerSettings);

    }

    internal void Save(int databaseVersion)
    {
      writer.WriteStartDocument(true);
      writer.WriteStartElement("panel-template");
      writer.WriteStartAttribute("dbversion");
      writer.WriteValue(databaseVersion);
      writer.WriteEndAttribute();
      // The filter is chosen per record: a PanelIndexField index filters on the record's identity
      // column, a non-null BuildInReference filters on that column, and otherwise the panel is
      // reached through the joined tables.
      foreach (var record in Program.GetRecords())
      {
        if (record.Index is PanelIndexField)
        {
          SaveReadData(record, SelectPanelRecords(record, record.Identity));
        }
        else if (record.BuildInReference != null)
        {
          SaveReadData(record, SelectPanelRecords(record, record.BuildInReference));
        }
        else
        {
          SaveReadData(record, SelectPanelRecords(record, null));
        }
      }

      writer.WriteEndDocument();
      writer.Flush();
      writer.Close();
    }

    private void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        command.Dispose();
      }
    }

    /// <summary>
    /// Column i of the reader is read as field i, which holds because SelectPanelRecords builds its
    /// select list in the order of record.Fields. A DBNull column still gets a named field element,
    /// but with no content.
    /// </summary>
    private void SaveReadData(Record record, String sqlQuery)
    {
      command.CommandText = sqlQuery;
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          writer.WriteStartElement("record");
          writer.WriteStartAttribute("name");
          writer.WriteValue(record.Name);
          writer.WriteEndAttribute();
          var index = 0;
          foreach (var fieldObject in record.Fields)
          {
            writer.WriteStartElement("field");
            writer.WriteStartAttribute("name");
            writer.WriteValue(fieldObject.Name);
            writer.WriteEndAttribute();
            if (!reader.IsDBNull(index))
            {
              fieldObject.Write(reader, writer, index);
            }
            writer.WriteEndElement();
            index++;
          }

          writer.WriteEndElement();
        }
      }
    }

    /// <summary>
    /// A field that needs a join selects the referenced table's index column instead of its raw
    /// key. For example, the second such field becomes R1 plus that table's index name, joined by
    /// JOIN table R1 ON R1.identity=record.field. The panel number is appended as a literal, not a
    /// parameter.
    /// </summary>
    private String SelectPanelRecords(Record record, Field panelId)
    {
      var sqlBuilder = new StringBuilder("SELECT ");
      var addColon = false;
      var joins = 0;
      var joinedFields = new List<Field>();
      foreach (var field in record.Fields)
      {
        if (addColon) sqlBuilder.Append(',');

        var references = field.NeedJoin();
        if (references != null)
        {
          joinedFields.Add(field);
          sqlBuilder.Append('R');
          sqlBuilder.Append(joins);
          sqlBuilder.Append('.');
          sqlBuilder.Append(references.Index.Name);
          joins++;
        }
        else
        {
          sqlBuilder.Append(record.Name);
          sqlBuilder.Append('.');
          sqlBuilder.Append(field.Name);
        }

        addColon = true;
      }

      sqlBuilder.Append(" FROM ");
      sqlBuilder.Append(record.Name);
      // build joins
      joins = 0;
      foreach (var field in joinedFields)
      {
        var reference = field.NeedJoin();
        sqlBuilder.Append(" JOIN ");
        sqlBuilder.Append(reference.Name);
        sqlBuilder.Append(" R");
        sqlBuilder.Append(joins);
        sqlBuilder.Append(" ON R");
        sqlBuilder.Append(joins);
        sqlBuilder.Append('.');
        sqlBuilder.Append(reference.Identity.Name);
        sqlBuilder.Append("=");
        sqlBuilder.Append(record.Name);
        sqlBuilder.Append('.');
        sqlBuilder.Append(field.Name);
        joins++;
      }

      if (panelId != null || joinedFields.Count > 0) sqlBuilder.Append(" WHERE ");
      // Write the panel conditions
      if (panelId != null)
      {
        sqlBuilder.Append(record.Name);
        sqlBuilder.Append('.');
        sqlBuilder.Append(panelId.Name);
        sqlBuilder.Append("=");
        sqlBuilder.Append(panel);
      }
      else
      {
        joins = 0;
        // The cast is unchecked, so every field that NeedJoin returns non-null for must be an
        // OtherReferenceField, or the loop throws InvalidCastException. Without a panel column, a
        // row is kept only when every joined row carries this panel, so a record with neither a
        // panel field nor any join is selected without a WHERE clause.
        foreach(OtherReferenceField field in joinedFields)
        {
          if (joins > 0) sqlBuilder.Append(" AND ");
          var reference = field.NeedJoin();

          sqlBuilder.Append(" R");
          sqlBuilder.Append(joins);
          sqlBuilder.Append('.');
          sqlBuilder.Append(reference.BuildInReference.Name);
          sqlBuilder.Append("=");
          sqlBuilder.Append(panel);
          joins++;
        }
        
      }
      return sqlBuilder.ToString();
    }

    private readonly Int32 panel;
    private readonly XmlWriter writer;
    private readonly DbCommand command;
  }
}
