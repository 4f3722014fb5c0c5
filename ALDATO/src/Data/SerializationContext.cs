/*
 * Writes data objects to a versioned binary stream and rebuilds them from it. SerializeObjects
 * first lets each non-null root add the objects it depends on to DataIntfs, then writes the
 * version, one table of distinct types, the type indexes of dependents and of roots, and finally
 * each payload, dependents first. DeserializeObjects reads the same sections in the same order and
 * creates every instance from its type index before any payload is read, so all objects exist when
 * Deserialize runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALDATO.EcoSystem;
using ToolBox;

namespace ALDATO.Data
{
    public class SerializationContext
    {
        /// <summary>
        /// Written as the first int; readers accept this or any lower number and expose it through
        /// Version.
        /// </summary>
        const int CurrentVersion = 4;

        public static void SerializeObjects(IEnumerable<IDataIntfBase> dataIntfs, Stream stream, IBinaryCache Cache, IJob job, bool StoreImageContent)
        {
            var sc = new SerializationContext();
            sc.Writer = new TypedBinaryWriter(stream);
            sc.Cache = Cache;
            sc.Job = job;
            sc.StoreImageContent = StoreImageContent;
            sc.Writer.Write(CurrentVersion);

            // This filtered sequence is lazy and is enumerated several times below, so the input
            // must yield the same items in the same order on each pass.
            dataIntfs = dataIntfs.Where(d => d!=null);

            foreach (var item in dataIntfs)
            {
                item.SerializeCollectDataObjects(sc);
            }

            var items = sc.DataIntfs.Concat(dataIntfs);
            // Distinct types in first-seen order, dependents before roots; for example, dependents
            // of types A, B, A and a root of type C give A=0, B=1, C=2.
            var typesList = new List<Type>(items.Select(e => e.GetType()).Distinct());
            sc.Writer.WriteListBegin();
            foreach (var type in typesList)
            {
                // Stores the assembly's simple name, which the reader matches case-insensitively
                // among the loaded assemblies.
                sc.Writer.Write(type.Assembly.GetName().Name);
                sc.Writer.Write(type.FullName);
            }
            sc.Writer.WriteListEnd();

            var typesDict = typesList.ToDictionary(e => e, e => typesList.IndexOf(e));
            sc.Writer.WriteListBegin();
            // The index lists come before the payloads so that the reader can create every object
            // first.
            foreach (var item in sc.DataIntfs)
            {
                sc.Writer.Write(typesDict[item.GetType()]);
            }
            sc.Writer.WriteListEnd();

            sc.Writer.WriteListBegin();
            foreach (var item in dataIntfs)
            {
                sc.Writer.Write(typesDict[item.GetType()]);
            }
            sc.Writer.WriteListEnd();


            // Payloads follow the order of the index lists, and the reader relies on that order.
            sc.Writer.WriteListBegin();
            foreach (var item in sc.DataIntfs)
            {
                item.Serialize(sc);
            }
            sc.Writer.WriteListEnd();

            sc.Writer.WriteListBegin();
            foreach (var item in dataIntfs)
            {
                item.Serialize(sc);
            }
            sc.Writer.WriteListEnd();
        }

        public static IEnumerable<IDataIntfBase> DeserializeObjects(Stream stream, IBinaryCache Cache, IJob job)
        {
            var context = new SerializationContext();
            context.Cache = Cache;
            context.Job = job;

            context.Reader = new TypedBinaryReader(stream);

            context.Version = context.Reader.Read<int>();
            if (context.Version > CurrentVersion)
                throw new SerInvalidVersionException(string.Format("Invalid Version of SerializationData Expected (max):{0}, Actual:{1}", CurrentVersion, context.Version));



            var typesList = new List<Type>();
            {
                context.Reader.ReadListBegin();

                while (!context.Reader.IsEndOfList())
                {
                    var asmFullName = context.Reader.Read<string>();
                    var typfullname = context.Reader.Read<string>();
                    // The assembly must already be loaded in the current domain; GetType with
                    // throwOnError true throws if the type is not found.
                    var asm = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.Equals(asmFullName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (null == asm)
                        throw new Exception("not able to loacate assembly: " + asmFullName);
                    Type type = asm.GetType(typfullname, true);
                    typesList.Add(type);
                }
                context.Reader.ReadListEnd();
            }

            // A written table holds each type once, so every index key is unique.
            var typesDict = typesList.ToDictionary(e => typesList.IndexOf(e), e => e);

            // Reads one type index and creates that type through its parameterless constructor; an
            // unknown index throws KeyNotFoundException.
            Func<IDataIntfBase> dataNext = delegate()
            {
                var typeIndex = context.Reader.Read<int>();
                var type = typesDict[typeIndex];
                if (!typeof(IDataIntfBase).IsAssignableFrom(type))
                    throw new InvalidCastException("type is not a data interface: " + type.FullName);
                return (IDataIntfBase)Activator.CreateInstance(type);
            };


            {
                context.Reader.ReadListBegin();

                while (!context.Reader.IsEndOfList())
                {
                    context.DataIntfs.Add(dataNext());
                }
                context.Reader.ReadListEnd();
            }

            var list = new List<IDataIntfBase>();
            {
                context.Reader.ReadListBegin();

                while (!context.Reader.IsEndOfList())
                {
                    list.Add(dataNext());
                }
                context.Reader.ReadListEnd();
            }

            // Each Deserialize must read exactly what the matching Serialize wrote, or every later
            // object reads from the wrong position.
            context.Reader.ReadListBegin();
            foreach (var item in context.DataIntfs)
            {
                item.Deserialize(context);
            }
            context.Reader.ReadListEnd();

            context.Reader.ReadListBegin();
            foreach (var item in list)
            {
                item.Deserialize(context);
            }
            context.Reader.ReadListEnd();

            // Only the roots are returned; the dependents remain in context.DataIntfs.
            return list;
        }

        public SerializationContext()
        {
            DataIntfs = new List<IDataIntfBase>();
        }

        public List<IDataIntfBase> DataIntfs
        { get; private set; }

        public IBinaryCache Cache
        { get; private set; }
        public IJob Job
        { get; private set; }

        public TypedBinaryWriter Writer
        { get; private set; }

        public TypedBinaryReader Reader
        { get; private set; }

        /// <summary>
        /// Set only when reading; it stays 0 while writing.
        /// </summary>
        public int Version
        { get; private set; }

        public bool StoreImageContent
        { get; set; }
    }
}
