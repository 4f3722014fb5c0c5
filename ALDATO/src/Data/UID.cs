/*
 * Holds an identifier made of a Guid type and a string value, plus an optional sub-value, that is
 * written to and read from a serialization context and compared by type and value.
 */
using System;
using ToolBox;


namespace ALDATO.Data
{
    public class UID : DataIntfBase, IUID
    {
        public UID() {}
        public UID(Guid type, string value)
            : this()
        {
            Type = type;
            Value = value;
        }

        public Guid Type { get; set; }
        public string Value { get; set; }
        public string SubValue { get; set; }

        /// <summary>
        /// Builds a new UID from any IUID; when copyDataIntfs is true the source's attached data
        /// interfaces are added too, which requires the argument to be a UID instance because of
        /// the cast.
        /// </summary>
        public static UID Copy(IUID uid, bool copyDataIntfs)
        {
            var r = new UID {Type = uid.Type, Value = uid.Value, SubValue = uid.SubValue};
            if (copyDataIntfs)
                r.AddDataIntfs(((UID)uid).GetDataIntfs());

            return r;
        }

        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
            // Field order after the base data must match Deserialize exactly: the type as its Guid
            // string, then Value, then SubValue.
            context.Writer.Write(Type.ToString());
            context.Writer.Write(Value);
            context.Writer.Write(SubValue);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            // Guid.Parse reverses the ToString written in Serialize; a malformed string throws
            // FormatException.
            Type = Guid.Parse(context.Reader.Read<string>());
            Value = context.Reader.Read<string>();
            SubValue = context.Reader.Read<string>();
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() | Value.GetHashCode();
        }

        /// <summary>
        /// SubValue takes no part in equality, so two UIDs differing only in SubValue are equal;
        /// GetHashCode likewise uses only Type and Value.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is UID ? Type == ((UID)obj).Type && Value == ((UID)obj).Value : base.Equals(obj);
        }

    }
}
