/*
 * Attaches one string of data per element through extensible storage under a fixed schema GUID.
 * GetSchema looks the schema up and builds it on first use; WriteData opens its own transaction
 * only when the document is not already modifiable, and ReadData returns null for elements without
 * stored data.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Solveria.Common
{
    public class UserDataStorage
    {
        readonly Document doc;
        
        public static Guid SchemaGuid
        {
            get
            {
                return new Guid("{A01429BF-023B-4919-AD76-F126B17C6A9D}");
            }
        }

        public UserDataStorage(Document doc)
        {
            this.doc = doc;
        }

        public void WriteData(Element element, string xmlData)
        {
            // Any failure, including a missing schema, is caught below, so a failed write returns
            // normally.
            try
            {
                using (Schema schema = GetSchema())
                {

                    using (Transaction tr = new Transaction(doc))
                    {
                        // An existing transaction of the caller is reused; only a transaction
                        // started here is committed.
                        if (!doc.IsModifiable)
                        {
                            tr.Start("Write user data");
                        }
                        using (Entity userDataEntity = new Entity(schema))
                        {

                            userDataEntity.Set("solveria_data", xmlData);


                            // Replaces any earlier entity of this schema on the element, so one
                            // string per element is kept.
                            element.SetEntity(userDataEntity);

                        }

                        if (tr.HasStarted())
                        {
                            tr.Commit();
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public string ReadData(Element element)
        {
            using (Schema schema = GetSchema())
            {
                using (Entity userDataEntity = element.GetEntity(schema))
                {

                    // An element with nothing stored returns an invalid entity, which leads to the
                    // null result.
                    if (userDataEntity.IsValid())
                    {
                        return userDataEntity.Get<string>("solveria_data");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when building the schema fails.
        /// </summary>
        private Schema GetSchema()
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            try
            {

                if (schema == null)
                {
                    using (SchemaBuilder sb = new SchemaBuilder(SchemaGuid))
                    {

                        sb.SetReadAccessLevel(AccessLevel.Public);
                        sb.SetWriteAccessLevel(AccessLevel.Public);
                        sb.SetSchemaName("solveria_user_data");
                        sb.AddSimpleField("solveria_data", typeof(string));
                        schema = sb.Finish();
                    }
                }
            }
            catch
            {
                return null;
            }
            return schema;
        }
    }
}
