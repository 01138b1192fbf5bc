/*
 * Wraps a FileAttributes flag value, fixed at construction, and gives it value equality. Two
 * instances are equal when their complete flag sets are identical. The hash code is the numeric
 * flag value, so equal instances always hash alike. The == and != operators go through the static
 * object.Equals, which handles null on either side before reaching the instance Equals methods.
 */
using System;
using System.IO;

namespace Rebex.IO.FileSystem
{
    /// <summary>
    /// Represents a structure that contains attributes of the <see cref="FileSystemNode"/>.
    /// </summary>
    public class NodeAttributes : IEquatable<NodeAttributes>
    {
        private FileAttributes _fileAttributes;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeAttributes"/>.
        /// </summary>
        public NodeAttributes(FileAttributes fileAttributes)
        {
            FileAttributes = fileAttributes;
        }

        /// <summary>
        /// Gets file system attributes of the file node.
        /// </summary>
        public FileAttributes FileAttributes
        {
            get { return _fileAttributes; }
            // The private setter is used only by the constructor, so an instance never changes
            // after creation.
            private set { _fileAttributes = value; }
        }

        /// <summary>
        /// Returns <c>true</c> if the file attributes contain file read-only flag; otherwise, <c>false</c>.
        /// </summary>
        public bool IsReadOnly
        {
            // Masks the ReadOnly bit. ReadOnly|Hidden leaves a nonzero value, so the result is
            // true; Archive alone leaves 0, so it is false.
            get { return (FileAttributes & FileAttributes.ReadOnly) != 0; }
        }

        /// <summary>
        /// Indicates whether the current <see cref="NodeAttributes"/> is equal to another <see cref="NodeAttributes"/>.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">
        /// An <see cref="NodeAttributes"/> object to compare with this object.
        /// </param>
        public bool Equals(NodeAttributes other)
        {
            do
            {
                // A null argument is never equal, even though two null references compare equal
                // through the == operator.
                if (ReferenceEquals(null, other))
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
            }
            while (false);

            // Compares the whole flag set, so ReadOnly and ReadOnly|Archive are not equal even
            // though both report IsReadOnly as true.
            return FileAttributes == other.FileAttributes;
        }

        /// <summary>
        /// Indicates whether this <see cref="NodeAttributes"/> is equal to another object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            do
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Requires the exact same runtime type, so an instance of a derived type is never
                // equal to a base instance through this overload, even when the flags match.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
            }
            while (false);

            return Equals((NodeAttributes)obj);
        }

        /// <summary>
        /// Returns a hash code for this <see cref="NodeAttributes"/>.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Uses the enum's numeric value, for example ReadOnly|Hidden gives 1|2 = 3.
            return (int)FileAttributes;
        }

        /// <summary>
        /// Compares left field with the right <see cref="NodeAttributes"/> whether they are equal.
        /// </summary>
        /// <param name="left">First <see cref="NodeAttributes"/>.</param>
        /// <param name="right">Second <see cref="NodeAttributes"/>.</param>
        /// <returns><c>true</c> if the left is equal to the <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(NodeAttributes left, NodeAttributes right)
        {
            // object.Equals returns true when both sides are null, false when only one is, and
            // otherwise calls left.Equals(object right).
            return Equals(left, right);
        }

        /// <summary>
        /// Compares left field with the right <see cref="NodeAttributes"/> whether they are unequal.
        /// </summary>
        /// <param name="left">First <see cref="NodeAttributes"/>.</param>
        /// <param name="right">Second <see cref="NodeAttributes"/>.</param>
        /// <returns><c>true</c> if the left is not equal to the <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(NodeAttributes left, NodeAttributes right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Returns a string representation of this <see cref="NodeAttributes"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents value of this <see cref="NodeAttributes"/>.</returns>
        public override string ToString()
        {
            // Flag enums format as their member names, for example "FileAttributes: ReadOnly,
            // Hidden".
            return string.Format("FileAttributes: {0}", FileAttributes);
        }
    }
}
