using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Web
{
    public class HtmlNativePointer
    {
        object mNativeObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlNativePointer"/> class.
        /// </summary>
        /// <param name="nativeObject">The native object.</param>
        public HtmlNativePointer(object nativeObject)
        {
            mNativeObject = nativeObject;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(HtmlNativePointer left,HtmlNativePointer right)
        {
            bool returnValue = false;
            
            // Casting to object makes these null checks compare references instead of calling this
            // operator again.
            if(((object)left)!=null&&((object)right)!=null)
            {
                IntPtr leftValue=IntPtr.Zero;
                IntPtr rightValue=IntPtr.Zero;
                try
                {
                    // Querying IUnknown on the same COM object always yields the same pointer, so
                    // equal pointers mean both wrappers refer to one underlying object, even when
                    // they are different runtime wrappers.
                    leftValue = Marshal.GetIUnknownForObject(left.mNativeObject);
                    rightValue = Marshal.GetIUnknownForObject(right.mNativeObject);
                    returnValue = leftValue == rightValue;
                }
                finally
                {
                    // Each GetIUnknownForObject call adds a reference. Only pointers actually
                    // obtained are released, because the second call can throw after the first has
                    // succeeded.
                    if (leftValue != IntPtr.Zero)
                    {
                        Marshal.Release(leftValue);
                    }
                    if (rightValue != IntPtr.Zero)
                    {
                        Marshal.Release(rightValue);
                    }
                }
            }
            else
            {
                // This branch runs when either side is null. It is true only when both are null.
                returnValue = (object)left == (object)right;
            }
            return returnValue;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(HtmlNativePointer left,HtmlNativePointer right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            bool returnValue = false;
            
            // Null and objects of any other type are never equal to this instance.
            if(obj is HtmlNativePointer)
            {
                returnValue = this == (HtmlNativePointer)obj;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return GetPointerValue().GetHashCode();
        }

        /// <summary>
        /// Gets the pointer value.
        /// </summary>
        internal IntPtr GetPointerValue()
        {
            IntPtr returnValue = IntPtr.Zero;
            
            try
            {
                returnValue = Marshal.GetIUnknownForObject(mNativeObject);
            }
            finally
            {
                Marshal.Release(returnValue);
            }
            return returnValue;
        }
    }
}
