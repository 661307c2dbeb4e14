/*
 * Walks records stored in a CollectorBuffer in the order given by an array of record numbers,
 * handing out each key and value as a BufferInMemory reset to a byte range of the buffer's data.
 * MoveNext advances a position; Key and Value map it through pointers to the record's start offset
 * and lengths, with the value stored right after the key. The same two BufferInMemory objects are
 * reset and returned on every access, so a key or value must be copied before the next one is
 * read. Entry and Current carry no data.
 */
using System.Collections;

namespace Valdero.MapReduce.Common
{
    public class SortResultEnumerator : IDictionaryEnumerator
    {
        public SortResultEnumerator(CollectorBuffer buffer, int count, int[] pointers, int[] startOffsets,
				    int[] keyLengths, int[] valueLengths)
	    {
		    this.buffer = buffer;
		    this.count = count;
		    this.pointers = pointers;
		    this.startOffsets = startOffsets;
		    this.keyLengths = keyLengths;
		    this.valueLengths = valueLengths;
		    // Starts before the first record, so MoveNext must be called before Key or Value.
		    this.index = -1;
            keyBuffer = new BufferInMemory();
            valueBuffer = new BufferInMemory();
	    }

	    public void Reset() {
            index = -1;
	    }

        public DictionaryEntry Entry
        {
            get
            {
                return default(DictionaryEntry);
            }
        }

        public bool MoveNext()
        {
		    index++;
    		if (index == count) 
	    	{
		        return false;
    		}
    		else 
	    	{
			    return true;
		    }
	    }

        public object Current
        {
            get
            {
                return null;
            }
        }

        public object Key
        {
            get
            {
                // get the offest
                int p = pointers[index];
                keyBuffer.Reset(buffer.GetData(), startOffsets[p], keyLengths[p]);
		        return keyBuffer;
            }
        }

        public object Value
        {
            get
            {
                // get the offest
                int p = pointers[index];
                // Value bytes follow the key: a record at offset 100 with key length 8 has its
                // value from 108.
                valueBuffer.Reset(buffer.GetData(), startOffsets[p] + keyLengths[p], valueLengths[p]);
		        return valueBuffer;
            }
        }

        
        #region private members

        private CollectorBuffer buffer;
        private int count;
        //index scanning from 0 to count
        private int index;
        private int[] pointers;
        private int[] startOffsets;
        private int[] keyLengths;

        private BufferInMemory keyBuffer;
        private int[] valueLengths;
        private BufferInMemory valueBuffer;

        #endregion private members
    }
}
