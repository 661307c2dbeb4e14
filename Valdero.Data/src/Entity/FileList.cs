using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valdero.Data.Entity {
    /// <summary>
    /// This specialized list of file data objects is used to group those files
    /// of the same type. The group is also responsible to keep the files being added
    /// to it consistent with the type of the file
    /// data objects.
    /// </summary>
    /// <note>
    /// Adding a non consistnet file data object will cause
    /// the group to throw an exception.
    /// </note>
    [Serializable]
    public class FileList : IList<FileData>, ISerializable
    {
        /// <summary>
        /// This is an internal instance of a list of file data objects.
        /// </summary>
        protected List<FileData> instance = new List<FileData>();

        /// <summary>
        /// This is the type of the files contained in the group.
        /// It cannot be changed and is initialized by the constructor.
        /// </summary>
        protected FileDataType fileType;

        /// <summary>
        /// Returns the file type for the specific group.
        /// </summary>
        public FileDataType Type
        {
            get { return this.fileType; }
        }

        /// <summary>
        /// Initializes a new instance of the FileList class
        /// using the FileDataType.All as a type for the files in the list.
        /// </summary>
        public FileList() : this(FileDataType.All) {}
        
        /// <summary>
        /// Initializes a new instance of the FileList class.
        /// </summary>
        /// <param name="type">The type of the files in the list</param>
        public FileList(FileDataType type)
        {
            this.fileType = type;
        }

        /// <summary>
        /// Initializes a new instance of the FileList class from the data
        /// provided with the passed SerializationInfo instance.
        /// </summary>
        /// <param name="info">The SerializationInfo instance to be used.</param>
        /// <param name="context">The StreamingContext instance to be used.</param>
        public FileList(SerializationInfo info, StreamingContext context)
        {
            this.fileType = (FileDataType)info.GetValue("type", typeof(FileDataType));
            this.instance = (List<FileData>)info.GetValue("instance", typeof(List<FileData>));
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of this instance.
        /// </summary>
        public void AddRange(System.Collections.Generic.IEnumerable<FileData> files)
        {
            if (files == null) {
                throw new ArgumentNullException("files argument cannot be null", "files");
            }

            if (this.fileType != FileDataType.All)
            {
                foreach (FileData file in files)
                {
                    if (file.Type != this.fileType)
                    {
                        throw new ArgumentException(String.Format("File {0} has wrong type: [Expected: {1}, Actual: {2}]",
                                                                  file.Path, this.fileType, file.Type));
                    }
                }
            }

            this.instance.AddRange(files);
        }

        #region IList<FileData> Members

        /// <summary>
        /// Fetches the index of the specified FileData instance.
        /// The value -1 is returned if the FileData is not fund in this
        /// instance.
        /// </summary>
        /// <param name="item">The FileData instance for which the index is fetched.</param>
        /// <returns>If the FileData is in the list its index. Otherwise -1.</returns>
        public int IndexOf(FileData item)
        {
            return this.instance.IndexOf(item);
        }

        /// <summary>
        /// Inserts the given FileData instance to the index. Elements are shoved down
        /// from the original index up to the end of the list. Note that the file the item
        /// refers to must be correctly typed in order to be succesfully inserted.
        /// </summary>
        /// <param name="index">The index at which the element have to be stored.</param>
        /// <param name="item">The item to be inserted.</param>
        public void Insert(int index, FileData item)
        {
            if (item == null) {
                throw new ArgumentNullException("Cannot insert a null FileData instance.", "item");
            }

            this.CheckFileType(item);

            this.instance.Insert(index, item);
        }

        /// <summary>
        /// This method removes the item referenced by the specified integer
        /// index. Note that an ArgumentOutOfRangeException is thrown
        /// if the index doesn't refer to an existing item in the list.
        /// </summary>
        /// <param name="index">The numerical index of the item.</param>
        public void RemoveAt(int index)
        {
            this.instance.RemoveAt(index);
        }

        /// <summary>
        /// Sets or gets the item stored in this list at the specified index.
        /// Note that an ArgumentOutOfRangeException is thrown in case an
        /// attempt to fetch  an item at a non existing index is issued.
        /// </summary>
        public FileData this[int index]
        {
            get { return this.instance[index]; }
            set
            {
                if (value == null) {
                    throw new ArgumentNullException("Cannot insert a null FileData instance.", "item");
                }

                this.CheckFileType(value);

                this.instance[index] = value;
            }
        }

        #endregion

        #region ICollection<FileData> Members

        /// <summary>
        /// Adds an item to the list. The item must not be null and must be
        /// correctly typed in order to be added to the list.
        /// </summary>
        /// <param name="item">The item to be added to the list.</param>
        public void Add(FileData item)
        {
            if (item == null) {
                throw new ArgumentNullException("Cannot add a null FileData instance.", "item");
            }

            this.CheckFileType(item);

            this.instance.Add(item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            this.instance.Clear();
        }

        /// <summary>
        /// Checks if the list contains a specific value.
        /// </summary>
        public bool Contains(FileData item)
        {
            return this.instance.Contains(item);
        }

        /// <summary>
        /// Copies the content of this list to the given array.
        /// </summary>
        public void CopyTo(FileData[] array, int arrayIndex)
        {
            this.instance.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Fetches the number of objects hold by this instance.
        /// </summary>
        public int Count
        {
            get { return this.instance.Count; }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// This method removes the specified item from the list.
        /// Note that an ArgumentNullException is thrown if
        /// the item provided is null.
        /// </summary>
        public bool Remove(FileData item)
        {
            if (item == null) {
                throw new ArgumentNullException("Cannot remove a null FileData instance.", "item");
            }

            return this.instance.Remove(item);
        }

        #endregion

        #region IEnumerable<FileData> Members

        public IEnumerator<FileData> GetEnumerator()
        {
            return this.instance.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.instance.GetEnumerator();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Given a FileData instance this method checks wether its type. It's not
        /// allowed to the clients to insert a FileData instance of a different
        /// type that is not consistent with the type stored in this instance.
        /// </summary>
        private bool IsInvalidType(FileData item)
        {
            return item.Type != this.fileType && this.fileType != FileDataType.All;
        }

        /// <summary>
        /// In case the FileData instance is not of the same type as the type
        /// set in this instances an exception is thrown.
        /// </summary>
        private void CheckFileType(FileData item)
        {
            bool invalidType = IsInvalidType(item);
            if (invalidType) {
                throw new ArgumentException(String.Format("Invalid file type: (Expected : {0}, Actual: {1})", this.fileType, item.Type), "item");
            }
        }

        /// <summary>
        /// This method is autonomously called by the .NET Remoting framework
        /// in order to perform the serialization. As the Remoting framework
        /// requires specific attributes or the inheritance from some base class
        /// such as MBR, because of the type hirearchy, the implementation was
        /// extended from the ISerializable interface.
        /// </summary>
        /// <param name="info">The info hold by this instance.</param>
        /// <param name="context">The serialization context.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("type", this.fileType);
            info.AddValue("instance", this.instance);
        }
        #endregion
    }
}
