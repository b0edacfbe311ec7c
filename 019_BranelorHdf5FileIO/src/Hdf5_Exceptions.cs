using System;

namespace Branelor.Hdf5.FileIO
{
    // ---------------------------------------------------

    /// <summary>
    /// No identifier for Hdf5 resource(group, dataset, attribute, ...)).
    /// Did you close the resource (e.g. by disposal).           
    /// </summary>
    public class Hdf5MissingIdentifierException : System.Exception
    {
        /// <summary>
        /// Carries a caller-supplied message, unlike most of the exceptions below.
        /// </summary>
        public Hdf5MissingIdentifierException(String message)
            : base(message)
        {
        }
    }

    // ----------------------------------------------------

    /// <summary>
    /// Attribute already exists for H5 object, change internal data access index and retry.
    /// </summary>
    public class Hdf5AttributeAlreadyExistException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals the duplicate attribute.
        /// </summary>
        public Hdf5AttributeAlreadyExistException()
            : base()
        {
        }

    }

    // ----------------------------------------------------

    /// <summary>
    /// File already exists an cannot be overwritten because of input argument.
    /// </summary>
    public class Hdf5FileExistsException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals that the file exists.
        /// </summary>
        public Hdf5FileExistsException()
            :base()
        {
        }
    }

    // ----------------------------------------------------

    /// <summary>
    /// The file was not found.  
    /// </summary>
    public class Hdf5FileNotFoundException : System.IO.FileNotFoundException
    {
        /// <summary>
        /// Derives from FileNotFoundException, so existing catch blocks for that type and for
        /// IOException also catch this one.
        /// </summary>
        public Hdf5FileNotFoundException()
            :base()
        {
        }
    }

    // ---------------------------------------------------

    /// <summary>
    /// Target type of attribute does not match the source type found in file.          
    /// </summary>
    public class Hdf5TypeMismatchException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals that the stored and requested types differ.
        /// </summary>
        public Hdf5TypeMismatchException()
            : base()
        {
        }
    }

    // -------------------------------------------------------

    /// <summary>
    /// Unknown data type. Maybe you need to register the type e.g. by instantiate the class once.
    /// </summary>
    public class Hdf5UnknownDataTypeException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals that the type is not known.
        /// </summary>
        public Hdf5UnknownDataTypeException()
            : base()
        {
        }
    }

    // -------------------------------------------------------

    /// <summary>
    /// Unknown exception. Try again or restart Hdf5Filelib             
    /// </summary>
    public class Hdf5UnknownException : System.Exception
    {
        /// <summary>
        /// Has no message and no inner exception, so the cause must be found elsewhere.
        /// </summary>
        public Hdf5UnknownException()
            : base()
        {
        }
    }

    // -------------------------------------------------------

    /// <summary>
    /// The data type is not supported.
    /// </summary>
    public class Hdf5UnsupportedDataTypeException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals that the type is not supported.
        /// </summary>
        public Hdf5UnsupportedDataTypeException()
            : base()
        {
        }
    }

    // -------------------------------------------------------

    /// <summary>
    /// A link could not be created.
    /// </summary>
    public class Hdf5LinkCreationFailedException : System.Exception
    {
        /// <summary>
        /// Has no message. The type alone signals a failed link creation.
        /// </summary>
        public Hdf5LinkCreationFailedException()
            : base()
        {
        }
    }

    // -------------------------------------------------------

    public class Hdf5LinkAccessException : System.Exception
    {
        /// <summary>
        /// Carries a caller-supplied message describing the link that failed.
        /// </summary>
        public Hdf5LinkAccessException(String message)
            : base(message)
        {
        }

    }



}
