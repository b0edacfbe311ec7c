/*
 * Defines the attribute that carries nullable-annotation flags as a byte array. The single-byte
 * constructor wraps its value in a one-element array.
 */
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(
		AttributeTargets.Class |
		AttributeTargets.Event |
		AttributeTargets.Field |
		AttributeTargets.GenericParameter |
		AttributeTargets.Parameter |
		AttributeTargets.Property |
		AttributeTargets.ReturnValue,
		AllowMultiple = false,
		Inherited = false
	)]
	internal sealed class NullableAttribute : Attribute
	{
		public readonly byte[] NullableFlags;

		public NullableAttribute(byte b)
		{
			this.NullableFlags = new byte[] { b };
		}

        public NullableAttribute(byte[] b)
		{
			// The array is stored as passed in, without a copy.
			this.NullableFlags = b;
		}
	}
}
