/*
 * Describes a variable by its offset and data type, both set once in the constructor; a
 * SyncValue.Variable node takes its own DataType from Type.
 */
namespace DL500.Panel.Connection.Synchronization.Program
{
    internal sealed class SyncVariable
    {
        private int offset;
        private SyncDataType type;

        internal SyncVariable(int offset, SyncDataType type)
        {
            this.offset = offset;
            this.type = type;
        }

        internal int Offset
        {
            get
            {
                return this.offset;
            }
        }

        internal SyncDataType Type
        {
            get
            {
                return this.type;
            }
        }
    }
}
