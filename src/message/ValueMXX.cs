/*
 * Reads and writes one field of the parent message. Each accessor first calls setupPosition, then
 * passes the parent's Reader (for gets) or Writer (for sets) to P2TypeParser or P2TypeComposer,
 * along with the precision from the field's type descriptor.
 */
namespace ru.torreren.cgate.message
{
    public class ValueMXX : Value
    {
        public ValueMXX(Message parent, FieldDesc fielddesc) : base(parent, fielddesc) { }

        public override string asString()
        {
            setupPosition();
            return P2TypeParser.ParseMXX(_parent.Reader, _fielddesc.TypeDecriptor.Precision);
        }

        public override byte[] asBytes()
        {
            setupPosition();
            // The byte form reads with the same precision as asString.
            return P2TypeParser.ParseMXXAsBytes(_parent.Reader, _fielddesc.TypeDecriptor.Precision);
        }

        public override void set(string val)
        {
            setupPosition();
            P2TypeComposer.ComposeMXX(_parent.Writer, val, _fielddesc.TypeDecriptor.Precision);
        }

        public override void set(byte[] val)
        {
            setupPosition();
            // Byte input takes the same compose path and precision as string input.
            P2TypeComposer.ComposeMXX(_parent.Writer, val, _fielddesc.TypeDecriptor.Precision);
        }
    }
}
