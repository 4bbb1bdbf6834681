/*
 * Stores two kinds of extensible-storage data in a Revit document: one JSON settings string on the
 * project information element, and a catalogue marker (catalogue GUID plus kind) on individual
 * elements. Each schema is found by its GUID and is built with a SchemaBuilder only when that
 * lookup returns null, so later calls reuse the registered schema. Reading settings may open its
 * own transaction to register the schema, while SaveSettingData opens none and relies on a
 * transaction the caller already holds. Most failures are caught and discarded, so stored data
 * stays unchanged and no error is raised.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Solveria.Addon;

namespace Solveria.Common
{
    public class InfoGenerator
    {
        public InfoGenerator()
        {
        }

        /// <summary>
        /// Defines the settings schema with a single string field, with public read and write
        /// access. The field name must stay identical to the one used by SaveSettingData and
        /// GetSettingData.
        /// </summary>
        Schema CreateSettingSchema()
        {
            using (SchemaBuilder sb = new SchemaBuilder(RevitAddon.Instance.SettingsGuid))
            {
                sb.SetReadAccessLevel(AccessLevel.Public);
                sb.SetWriteAccessLevel(AccessLevel.Public);
                sb.SetSchemaName("solveria_project");
                sb.AddSimpleField("solveria_setting", typeof(string));

                return sb.Finish();
            }
        }

        /// <summary>
        /// Returns the registered schema, or builds it when the lookup finds none; with
        /// startTransaction true the creation is wrapped in a transaction named by a localized
        /// string. Any exception during creation returns null instead of propagating.
        /// </summary>
        Schema GetSettingSchema(Document doc, bool startTransaction)
        {
            Schema schema = Schema.Lookup(RevitAddon.Instance.SettingsGuid);
            try
            {
                if (schema == null)
                {
                    if (startTransaction)
                    {
                        using (Autodesk.Revit.DB.Transaction tr = new Autodesk.Revit.DB.Transaction(doc))
                        {
                            tr.Start(LocalizedStrings.Add_settings_schema_action);
                            schema = CreateSettingSchema();
                            tr.Commit();
                        }
                    }
                    else
                    {
                        schema = CreateSettingSchema();
                    }
                }
            }
            catch
            {
                return null;
            }

            return schema;
        }

        public void SaveSettingData(Document doc, string jsonData)
        {
            // Any exception from the schema lookup, entity creation or SetEntity is caught below,
            // so a failed save returns normally and leaves nothing written.
            try
            {
                using (ProjectInfo pInfo = doc.ProjectInformation)
                {
                    // False here means no nested transaction is started; writing the entity is a
                    // document change that runs inside whatever transaction the caller has open.
                    using (Schema schema = GetSettingSchema(doc, false))
                    {
                        using (Entity userDataEntity = new Entity(schema))
                        {
                            userDataEntity.Set("solveria_setting", jsonData);
                            // SetEntity replaces an existing entity of the same schema, so only
                            // the latest JSON string is kept.
                            pInfo.SetEntity(userDataEntity);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public string GetSettingData(Document doc)
        {
            using (ProjectInfo pInfo = doc.ProjectInformation)
            {
                using (Schema schema = GetSettingSchema(doc, true))
                {
                    // When the schema could not be obtained, the entity is null and the method
                    // falls through to return null.
                    using (Entity userDataEntity = schema != null ? pInfo.GetEntity(schema) : null)
                    {
                        // GetEntity yields an invalid entity when nothing was stored for this
                        // schema, so IsValid separates "never saved" from stored settings.
                        if (userDataEntity != null && userDataEntity.IsValid())
                        {
                            return userDataEntity.Get<string>("solveria_setting");
                        }
                    }
                }
            }

            return null;
        }

        public bool HasSettingData(Document doc)
        {
            // Only looks the schema up and never creates it, so this returns false in a session
            // where the schema has not been registered yet.
            using (Schema schema = Schema.Lookup(RevitAddon.Instance.SettingsGuid))
            {
                return schema != null && doc.ProjectInformation.GetEntity(schema).IsValid();
            }
        }

        /// <summary>
        /// Catalogue schema with two string fields whose names must match those written in AddInfo.
        /// </summary>
        Schema CreateCatalogueSchema()
        {
            using (SchemaBuilder sb = new SchemaBuilder(Settings.CatalogueSchemaGuid))
            {
                sb.SetReadAccessLevel(AccessLevel.Public);
                sb.SetWriteAccessLevel(AccessLevel.Public);
                sb.SetSchemaName("solveria_catalogue");
                sb.AddSimpleField("catalogue_guid", typeof(string));
                sb.AddSimpleField("catalogue_kind", typeof(string));

                return sb.Finish();
            }
        }

        /// <summary>
        /// Marks an element imported from a catalogue with the product's catalogue GUID and its kind
        /// ("material", "object", "sandwich") in extensible storage.
        /// </summary>
        public void AddInfo(Element e, string catalogueGuid, Document doc, string kind)
        {
            try
            {
                using (Autodesk.Revit.DB.Transaction tr = new Autodesk.Revit.DB.Transaction(doc))
                {
                    // A transaction is started only when the document is not already modifiable;
                    // if the caller already has one open, the entity is written inside it and
                    // nothing is committed here.
                    if (!doc.IsModifiable)
                    {
                        tr.Start("SolveRia - catalogue info");
                    }

                    // Lookup first and build only when absent; building happens inside the same
                    // transaction as the write.
                    using (Schema schema = Schema.Lookup(Settings.CatalogueSchemaGuid) ?? CreateCatalogueSchema())
                    {
                        using (Entity catalogueEntity = new Entity(schema))
                        {
                            catalogueEntity.Set("catalogue_guid", catalogueGuid);
                            catalogueEntity.Set("catalogue_kind", kind);
                            e.SetEntity(catalogueEntity);
                        }
                    }

                    // Commits only a transaction that this method itself started.
                    if (tr.HasStarted())
                    {
                        tr.Commit();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
