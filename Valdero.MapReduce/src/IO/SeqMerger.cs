/*
 * Merges several key-sorted sequence files into one key-ordered stream of raw pairs. The
 * PriorityQueue base serves as a heap of SeqDescriptor objects ordered by each file's current key.
 * Merge opens the files, loads each first record and queues the non-empty files; MoveNext then
 * takes the smallest key, advances that file and restores heap order. Results come out through Key
 * and Value; Current and Entry carry nothing. Close, Progress, CurrentPosition and
 * SetStartPositions walk the dictionary Merge builds, so they need Merge to have run with at least
 * one source.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;

using Valdero.MapReduce.Common;
using Valdero.MapReduce.Utility;
#endregion

namespace Valdero.MapReduce.IO
{
	public class SeqMerger : PriorityQueue, IDictionaryEnumerator
	{
		private const int MillionBytes = 1024*1024;
		/// <summary>
		/// The total read-buffer budget is DefaultBufferSize mebibytes, split across the files by
		/// Initialize.
		/// </summary>
		private const int DefaultBufferSize = 100;
		
		private IList<string> sourceList;
		private IDictionary<string, SeqDescriptor> descDict;
		private ITypeComparator comparator;
		protected BuiltInTypeConverterFactory.ByteArrayToTypeConverter converter = null;

		private SeqDescriptor topDesc;

		private BufferInMemory currentRawKey;
		private BufferInMemory currentRawValue;
		private long streamLength = 0;

		#region IEnumerator Members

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
				return currentRawKey;
			}
		}

		public object Value
		{
			get
			{
				return currentRawValue;
			}
		}

		#endregion

		#region IDictionaryEnumerator Members

		public DictionaryEntry Entry
		{
			get
			{
				return new DictionaryEntry();
			}
		}

		public long StreamLength
		{
			get
			{
				return this.streamLength;
			}
		}

		/// <summary>
		/// Sums the read positions of every opened file, comparable with StreamLength, which sums
		/// their lengths.
		/// </summary>
		public long Progress
		{
			get
			{
				long total = 0;
				
				IDictionaryEnumerator e = (IDictionaryEnumerator)descDict.GetEnumerator();
				while (e.MoveNext())
				{
					SeqDescriptor desc = (SeqDescriptor)e.Value;
					total += desc.CurrentPosition();
				}
				return total;
			}
		}

		public IDictionary<string, long> CurrentPosition
		{
			get 
			{
				IDictionary<string, long> current = new Dictionary<string, long>();

				IDictionaryEnumerator e = (IDictionaryEnumerator)descDict.GetEnumerator();
				while (e.MoveNext())
				{
					string file = (string)e.Key;
					SeqDescriptor desc = (SeqDescriptor)e.Value;
					current.Add(file, desc.CurrentPosition());
				}
				return current;
			}
		}

		#endregion

		#region ctor
		public SeqMerger(IList<string> sourceList, ITypeComparator comparator)
			: this(sourceList, comparator, null)
		{
			
		}

		public SeqMerger(IList<string> sourceList, ITypeComparator comparator, BuiltInTypeConverterFactory.ByteArrayToTypeConverter converter)
		{
			this.sourceList = sourceList;
			this.comparator = comparator;
			this.converter = converter;
			this.currentRawKey = new BufferInMemory();
			this.currentRawValue = new BufferInMemory();
			this.descDict = null;
			this.streamLength = 0;
		}
		#endregion

		public bool SetStartPositions(IDictionary<string, long> positions)
		{
			// Names not in the merge are skipped; the result is false only when no positions are
			// given.
			if (positions != null && positions.Count > 0)
			{
				foreach(KeyValuePair<string, long> p in positions)
				{
					if (descDict.ContainsKey(p.Key))
					{
						SeqDescriptor desc = descDict[p.Key];
						desc.SetStartPosition(p.Value);
					}
				}
				return true;
			}
			return false;
		}
		#region IDictionaryEnumerator Members

		public void Reset()
		{
		}

		// MoveNext函数为Reduce函数提供key及value
		public bool MoveNext()
		{
			/* 如果队列为空，返回null,key与value都为空; 	* 如果队列不为空，取队头的SeqDescriptor，然后转移
			 * value到currentRawValue中，转移key到currentRawKey中
			 * 让该SeqDescriptor读取下一个key
			 * 如果读取成功，将key和value插入队列，以适应新队头
			 * 如果读取失败，不插入队列
			 */
			if (base.Size() == 0)
				return false;

			// The pair is taken before the descriptor advances, because advancing reloads the
			// buffers that GetRawKey and GetRawValue return.
			topDesc = (SeqDescriptor)base.Top();
			currentRawKey.Reset(topDesc.GetRawKey());
			currentRawValue.Reset(topDesc.GetRawValue());
			
			/* 让该SeqDescriptor读取下一个key，如果读取成功，就调整队列，否则，就将队列中队头弹出 	
			 * 如果读取成功，将key和value插入队列，以适应新队头
			 * 如果读取失败，不插入队列
			 */
			if (topDesc.NextRawKey())
			{
				BufferInMemory key = topDesc.GetRawKey();
				// The top file's key changed, so the heap is reordered; an exhausted file is
				// popped instead.
				base.Adjust();
			}
			else
			{
				base.Pop();
			}
			return true;
		}

		#endregion

		public IDictionaryEnumerator Merge()
		{
			Initialize();

			// Merge returns null when no file could be opened.
			if (descDict != null && descDict.Count > 0)
			{
				IDictionaryEnumerator e = (IDictionaryEnumerator)descDict.GetEnumerator();
				while (e.MoveNext())
				{
					SeqDescriptor desc = (SeqDescriptor)e.Value;
					// Files with no first record never enter the queue.
					if (desc.NextRawKey())
					{
						base.Insert(desc);
					}
				}
				return this;
			}
			return null;
		}

		public void Close()
		{
			IDictionaryEnumerator e = (IDictionaryEnumerator)descDict.GetEnumerator();
			while (e.MoveNext())
			{
				SeqDescriptor desc = (SeqDescriptor)e.Value;
				desc.Close();
			}
		}

		protected override bool LessThan(object left, object right, int leftIndex, int rightIndex)
		{
			SeqDescriptor leftDesc = (SeqDescriptor)left;
			SeqDescriptor rightDesc = (SeqDescriptor)right;
			
			BufferInMemory lk = null;
			BufferInMemory rk = null;

			lk = leftDesc.GetRawKey();
			rk = rightDesc.GetRawKey();
			// The test is strictly less, so equal keys are not less and their relative order is
			// left to the queue.
			int r = comparator.Compare(lk.Data, lk.Position, lk.Length, rk.Data, rk.Position, rk.Length);

			if (r < 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private void Initialize()
		{
			if (sourceList != null && sourceList.Count > 0)
			{
				// Each file gets DefaultBufferSize divided by the file count, at least 1, in
				// mebibytes. For example, 3 files get 33 MiB (34603008 bytes) each and 200 files
				// get 1 MiB each.
				int each = DefaultBufferSize/sourceList.Count;
				if (each < 1)
					each = 1;
				each = each * MillionBytes;

				this.descDict = new Dictionary<string, SeqDescriptor>();
				foreach(string file in sourceList)
				{
					SeqDescriptor desc = new SeqDescriptor(file);

					// Files that fail to open are left out without error and add nothing to
					// streamLength.
					if (desc.Initialization(each))
					{
						descDict.Add(file, desc);

						streamLength += desc.StreamLength();
					}	
				}

				if (descDict.Count > 0)
				{
					base.Initialize(descDict.Count);
				}
			}			
		}
   }
}
