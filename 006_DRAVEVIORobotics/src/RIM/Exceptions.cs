/*
 * Defines the exception types raised for controller, system, product, licence and settings
 * failures, so callers can tell failures apart by type. Every type derives straight from Exception
 * and adds no field, so none shares a base below Exception and a catch clause for one never
 * catches another. Each has the same four constructors: the protected serialization one, a
 * parameterless one, one taking a message and one also taking the causing exception. All state
 * lives in the base class, which is why none overrides GetObjectData.
 */
using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Thrown when a product or licence version can't be parsed.
    /// </summary>
    [Serializable]
    public class InValidProductOrLicenseVersionException : Exception
    {
        /// <summary>
        /// Deserialization calls this constructor; the base reads Message, InnerException and the
        /// stack trace back from info, and since the type adds no field nothing more is read.
        /// </summary>
        protected InValidProductOrLicenseVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// With no message, Message falls back to the framework's default text, which names the
        /// exception type.
        /// </summary>
        public InValidProductOrLicenseVersionException()
        {
        }

        /// <summary>
        /// A null message is kept as null, and Message then returns the same default text.
        /// </summary>
        public InValidProductOrLicenseVersionException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the error that caused this one in InnerException, so its type and stack trace stay
        /// reachable; inner may be null.
        /// </summary>
        public InValidProductOrLicenseVersionException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the named system is not on the controller.
    /// </summary>
    [Serializable]
    public class SystemNotFoundException : Exception
    {
        /// <summary>
        /// Without this constructor, formatter-based deserialization could not rebuild this
        /// [Serializable] type, because it looks up exactly this signature.
        /// </summary>
        protected SystemNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Also satisfies a generic new() constraint, since it is public and takes no arguments.
        /// </summary>
        public SystemNotFoundException()
        {
        }

        public SystemNotFoundException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the lower-level error as InnerException instead of losing it.
        /// </summary>
        public SystemNotFoundException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when modifying a system fails.
    /// </summary>
    [Serializable]
    public class SystemModificationFailedException : Exception
    {
        /// <summary>
        /// Protected, so only the runtime and derived types reach it; a derived type that adds a
        /// field must read it back here and write it in an overridden GetObjectData.
        /// </summary>
        protected SystemModificationFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Message becomes the default text naming SystemModificationFailedException.
        /// </summary>
        public SystemModificationFailedException()
        {
        }

        public SystemModificationFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Passing the caught error here keeps its stack trace under InnerException, which throwing
        /// a new message alone would lose.
        /// </summary>
        public SystemModificationFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when renaming a system fails.
    /// </summary>
    [Serializable]
    public class SystemRenameFailedException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from serialized data; all state, Message included, comes from the
        /// base class.
        /// </summary>
        protected SystemRenameFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public SystemRenameFailedException()
        {
        }

        /// <summary>
        /// The message is stored unchanged; the base class neither formats nor checks it.
        /// </summary>
        public SystemRenameFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException is set to inner as given, so null leaves no cause.
        /// </summary>
        public SystemRenameFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the rename process of a system fails.
    /// </summary>
    [Serializable]
    public class SystemRenameProcessFailed : Exception
    {
        /// <summary>
        /// Same deserialization hook as the other types here; the base restores every field, so
        /// nothing extra is read.
        /// </summary>
        protected SystemRenameProcessFailed(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// A catch for SystemRenameFailedException does not catch this type, since both derive
        /// straight from Exception.
        /// </summary>
        public SystemRenameProcessFailed()
        {
        }

        public SystemRenameProcessFailed(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException, with its own type and stack trace.
        /// </summary>
        public SystemRenameProcessFailed(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a system name breaks the naming rule.
    /// </summary>
    [Serializable]
    public class InvalidSystemNameException : Exception
    {
        /// <summary>
        /// Used only by formatter-based deserialization; ordinary code throws through the public
        /// constructors below.
        /// </summary>
        protected InvalidSystemNameException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InvalidSystemNameException()
        {
        }

        /// <summary>
        /// The message is the place to state which name was refused, since the type has no field
        /// for it.
        /// </summary>
        public InvalidSystemNameException(String message) : base(message)
        {
        }

        /// <summary>
        /// Inner may be null; then InnerException is null and only the message explains the
        /// failure.
        /// </summary>
        public InvalidSystemNameException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a licence is not found.
    /// </summary>
    [Serializable]
    public class LicenseNotFoundException : Exception
    {
        /// <summary>
        /// Restores the base fields from info; adding a field to this type also means overriding
        /// GetObjectData, or the field is lost in a round trip.
        /// </summary>
        protected LicenseNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Leaves Message at the framework's default text, which says no more than the type name.
        /// </summary>
        public LicenseNotFoundException()
        {
        }

        public LicenseNotFoundException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the caught error without changing it; Message is this constructor's message, not
        /// the inner one's.
        /// </summary>
        public LicenseNotFoundException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a product is not found.
    /// </summary>
    [Serializable]
    public class ProductNotFoundException : Exception
    {
        /// <summary>
        /// Required by the [Serializable] attribute for deserialization; the base class does all
        /// the reading.
        /// </summary>
        protected ProductNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ProductNotFoundException()
        {
        }

        /// <summary>
        /// With null, Message returns the default text instead of null.
        /// </summary>
        public ProductNotFoundException(String message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception's message does not become this one's; read InnerException to get it.
        /// </summary>
        public ProductNotFoundException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when creating a system fails.
    /// </summary>
    [Serializable]
    public class SystemCreationFailedException : Exception
    {
        /// <summary>
        /// Deserialization hook; the body is empty because the class adds no state, and the base
        /// handles info.
        /// </summary>
        protected SystemCreationFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Public parameterless form, also usable where a generic new() constraint creates the
        /// exception.
        /// </summary>
        public SystemCreationFailedException()
        {
        }

        public SystemCreationFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Passing the caught error keeps it under InnerException, so a handler can still inspect
        /// what made creation fail.
        /// </summary>
        public SystemCreationFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the settings of a system are not found.
    /// </summary>
    [Serializable]
    public class SettingsNotFoundException : Exception
    {
        /// <summary>
        /// Called with the serialized data and its context; the context goes to the base unchanged.
        /// </summary>
        protected SettingsNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public SettingsNotFoundException()
        {
        }

        public SettingsNotFoundException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException holds inner, which lets a handler walk the chain down to the first error.
        /// </summary>
        public SettingsNotFoundException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the system information is invalid.
    /// </summary>
    [Serializable]
    public class InValidSystemInfoException : Exception
    {
        /// <summary>
        /// The base constructor rejects a null info with ArgumentNullException, so this never
        /// rebuilds from missing data.
        /// </summary>
        protected InValidSystemInfoException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gives the default message naming InValidSystemInfoException.
        /// </summary>
        public InValidSystemInfoException()
        {
        }

        public InValidSystemInfoException(String message) : base(message)
        {
        }

        /// <summary>
        /// Chains the caught error; its stack trace stays on InnerException, not on this exception.
        /// </summary>
        public InValidSystemInfoException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when product settings can't be read, made or applied.
    /// </summary>
    [Serializable]
    public class ProductSettingsException : Exception
    {
        /// <summary>
        /// Deserialization hook; protected, so it is not part of the public way to create the
        /// exception.
        /// </summary>
        protected ProductSettingsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ProductSettingsException()
        {
        }

        /// <summary>
        /// One type covers reading, making and applying settings, so the message is the only thing
        /// that tells these cases apart.
        /// </summary>
        public ProductSettingsException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public ProductSettingsException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when an add-in from another vendor needs the add-in prepared option, which is not selected or licensed.
    /// </summary>
    [Serializable]
    public class NonABBRWAddinPreparedOptionNotSelectedOrLicensedException : Exception
    {
        /// <summary>
        /// Restores only the base state; whether the option was missing or unlicensed is not stored
        /// in a field, only in the message.
        /// </summary>
        protected NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public NonABBRWAddinPreparedOptionNotSelectedOrLicensedException()
        {
        }

        /// <summary>
        /// The message is the only place to name the add-in or option involved, since the type has
        /// no field for it.
        /// </summary>
        public NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the caught error in InnerException.
        /// </summary>
        public NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when an internal error occurs in the controller or its host layer.
    /// </summary>
    [Serializable]
    public class InternalSystemException : Exception
    {
        /// <summary>
        /// Formatter-based deserialization calls this; nothing is read beyond what Exception itself
        /// stores.
        /// </summary>
        protected InternalSystemException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Default message only, naming the type.
        /// </summary>
        public InternalSystemException()
        {
        }

        public InternalSystemException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the controller or host error as InnerException, so its own type survives the wrap.
        /// </summary>
        public InternalSystemException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the system to change is the active one.
    /// </summary>
    [Serializable]
    public class ActiveSystemException : Exception
    {
        /// <summary>
        /// Deserialization hook with an empty body; the base reads all the stored data.
        /// </summary>
        protected ActiveSystemException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ActiveSystemException()
        {
        }

        /// <summary>
        /// The message is stored as given; null yields the default text.
        /// </summary>
        public ActiveSystemException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException is fixed here and cannot be changed later, because Exception exposes it
        /// as read only.
        /// </summary>
        public ActiveSystemException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the boot server must be upgraded first.
    /// </summary>
    [Serializable]
    public class BootServerUpgradationRequiredException : Exception
    {
        /// <summary>
        /// Needed for the [Serializable] type to round-trip; it forwards info and context without
        /// reading them.
        /// </summary>
        protected BootServerUpgradationRequiredException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Creates the exception with the framework's generic message.
        /// </summary>
        public BootServerUpgradationRequiredException()
        {
        }

        public BootServerUpgradationRequiredException(String message) : base(message)
        {
        }

        /// <summary>
        /// Passes inner to the base, which stores it as InnerException.
        /// </summary>
        public BootServerUpgradationRequiredException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a licence is invalid.
    /// </summary>
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        /// <summary>
        /// Restores base state; a field added here would need matching write and read code to
        /// survive serialization.
        /// </summary>
        protected InvalidLicenseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InvalidLicenseException()
        {
        }

        /// <summary>
        /// A null message makes Message return the default text naming InvalidLicenseException.
        /// </summary>
        public InvalidLicenseException(String message) : base(message)
        {
        }

        /// <summary>
        /// The caught error stays reachable through InnerException.
        /// </summary>
        public InvalidLicenseException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a system of that name already exists.
    /// </summary>
    [Serializable]
    public class SystemAlreadyExistException : Exception
    {
        /// <summary>
        /// Deserialization hook; the stack trace of the first throw comes back with the other base
        /// fields.
        /// </summary>
        protected SystemAlreadyExistException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public SystemAlreadyExistException()
        {
        }

        /// <summary>
        /// The name of the existing system belongs in the message, since no field carries it.
        /// </summary>
        public SystemAlreadyExistException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing error as InnerException.
        /// </summary>
        public SystemAlreadyExistException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when activating a system fails.
    /// </summary>
    [Serializable]
    public class SystemActivationFailedException : Exception
    {
        /// <summary>
        /// Formatter-based deserialization finds this constructor by its exact signature; removing
        /// it breaks that round trip.
        /// </summary>
        protected SystemActivationFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Creates the exception with the default message naming the type.
        /// </summary>
        public SystemActivationFailedException()
        {
        }

        public SystemActivationFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the activation error under InnerException, with its own stack trace.
        /// </summary>
        public SystemActivationFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a system is corrupted.
    /// </summary>
    [Serializable]
    public class SystemCorruptedException : Exception
    {
        /// <summary>
        /// Rebuilds from info and context through the base; the class stores nothing of its own.
        /// </summary>
        protected SystemCorruptedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public SystemCorruptedException()
        {
        }

        public SystemCorruptedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the caught error and leaves it in InnerException.
        /// </summary>
        public SystemCorruptedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a controller already exists.
    /// </summary>
    [Serializable]
    public class ControllerAlreadyExistException : Exception
    {
        /// <summary>
        /// Deserialization hook; protected, so code outside the type and its subclasses cannot call
        /// it.
        /// </summary>
        protected ControllerAlreadyExistException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ControllerAlreadyExistException()
        {
        }

        /// <summary>
        /// The message is kept; null gives the default text.
        /// </summary>
        public ControllerAlreadyExistException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException takes inner as is, null included.
        /// </summary>
        public ControllerAlreadyExistException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a controller does not exist.
    /// </summary>
    [Serializable]
    public class ControllerDoesNotExistException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from info; ControllerAlreadyExistException is a separate type, so
        /// a catch for one misses the other.
        /// </summary>
        protected ControllerDoesNotExistException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Default message, naming ControllerDoesNotExistException.
        /// </summary>
        public ControllerDoesNotExistException()
        {
        }

        public ControllerDoesNotExistException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException.
        /// </summary>
        public ControllerDoesNotExistException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when connecting to a controller fails.
    /// </summary>
    [Serializable]
    public class ConnectionFailedException : Exception
    {
        /// <summary>
        /// Deserialization hook; the base class restores every stored field.
        /// </summary>
        protected ConnectionFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ConnectionFailedException()
        {
        }

        /// <summary>
        /// Nothing records the endpoint, so an address belongs in the message.
        /// </summary>
        public ConnectionFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wrapping the caught error here keeps its type and stack trace in InnerException.
        /// </summary>
        public ConnectionFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a controller path is invalid.
    /// </summary>
    [Serializable]
    public class InvalidControllerPathException : Exception
    {
        /// <summary>
        /// Needed to rebuild the [Serializable] type; it reads nothing beyond the base fields.
        /// </summary>
        protected InvalidControllerPathException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InvalidControllerPathException()
        {
        }

        /// <summary>
        /// There is no path field, so the message must carry the refused path if a handler needs
        /// it.
        /// </summary>
        public InvalidControllerPathException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the cause as InnerException.
        /// </summary>
        public InvalidControllerPathException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the products installation path is invalid.
    /// </summary>
    [Serializable]
    public class InvalidProductsInstallationPathException : Exception
    {
        /// <summary>
        /// Deserialization hook; the body stays empty because the class adds no state.
        /// </summary>
        protected InvalidProductsInstallationPathException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Default message naming the type.
        /// </summary>
        public InvalidProductsInstallationPathException()
        {
        }

        public InvalidProductsInstallationPathException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException becomes inner, so the original error is not lost.
        /// </summary>
        public InvalidProductsInstallationPathException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when installing a product fails.
    /// </summary>
    [Serializable]
    public class ProductInstallationFailedException : Exception
    {
        /// <summary>
        /// Called by formatter-based deserialization with the stored data; info must not be null.
        /// </summary>
        protected ProductInstallationFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ProductInstallationFailedException()
        {
        }

        /// <summary>
        /// A null message gives the default text naming the type.
        /// </summary>
        public ProductInstallationFailedException(String message) : base(message)
        {
        }

        /// <summary>
        /// Passing the caught error here keeps its stack trace under InnerException.
        /// </summary>
        public ProductInstallationFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a product is already added.
    /// </summary>
    [Serializable]
    public class ProductAlreadyExistException : Exception
    {
        /// <summary>
        /// Restores only the base state; the product's identity is not stored, so it is lost unless
        /// the message holds it.
        /// </summary>
        protected ProductAlreadyExistException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Default message naming the type.
        /// </summary>
        public ProductAlreadyExistException()
        {
        }

        public ProductAlreadyExistException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the caught error without altering it.
        /// </summary>
        public ProductAlreadyExistException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a licence of the same name is already added.
    /// </summary>
    [Serializable]
    public class SameNameLicensealreadyAdded : Exception
    {
        /// <summary>
        /// Deserialization hook; the type derives straight from Exception and is caught by catch
        /// (Exception).
        /// </summary>
        protected SameNameLicensealreadyAdded(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public SameNameLicensealreadyAdded()
        {
        }

        /// <summary>
        /// The message is the only place to name the duplicate licence.
        /// </summary>
        public SameNameLicensealreadyAdded(String message) : base(message)
        {
        }

        /// <summary>
        /// Inner is stored as InnerException, null included.
        /// </summary>
        public SameNameLicensealreadyAdded(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a product distribution is invalid.
    /// </summary>
    [Serializable]
    public class InvalidProductDistributionException : Exception
    {
        /// <summary>
        /// Rebuilds from serialized data; the class adds nothing to what Exception stores.
        /// </summary>
        protected InvalidProductDistributionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InvalidProductDistributionException()
        {
        }

        /// <summary>
        /// Stores the message; Message falls back to the default only when it is null.
        /// </summary>
        public InvalidProductDistributionException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException.
        /// </summary>
        public InvalidProductDistributionException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a product manifest can't be read.
    /// </summary>
    [Serializable]
    public class ProductManifestReaderException : Exception
    {
        /// <summary>
        /// Deserialization hook; protected and empty because the type holds no extra state.
        /// </summary>
        protected ProductManifestReaderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ProductManifestReaderException()
        {
        }

        /// <summary>
        /// The message is what tells which part of the manifest failed, since no field records it.
        /// </summary>
        public ProductManifestReaderException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wrapping the reader's error here keeps it under InnerException, with its own type.
        /// </summary>
        public ProductManifestReaderException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a feature dependency can't be read.
    /// </summary>
    [Serializable]
    public class FeatureDependencyException : Exception
    {
        /// <summary>
        /// Formatter-based deserialization calls this with the stored data; only base fields are
        /// read.
        /// </summary>
        protected FeatureDependencyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public FeatureDependencyException()
        {
        }

        /// <summary>
        /// There is no feature id field, so the message must name the feature if a handler needs
        /// it.
        /// </summary>
        public FeatureDependencyException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the read failure as InnerException.
        /// </summary>
        public FeatureDependencyException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a feature conflict can't be read.
    /// </summary>
    [Serializable]
    public class FeatureConflictException : Exception
    {
        /// <summary>
        /// Deserialization hook; this is a separate type from FeatureDependencyException, so a
        /// catch for one does not catch the other.
        /// </summary>
        protected FeatureConflictException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Creates the exception with the framework's default message.
        /// </summary>
        public FeatureConflictException()
        {
        }

        public FeatureConflictException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException.
        /// </summary>
        public FeatureConflictException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a licence does not fit the products or the other licences.
    /// </summary>
    [Serializable]
    public class LicenseNotCompatibleException : Exception
    {
        /// <summary>
        /// Rebuilds the exception; which licence or product did not fit is not stored in any field.
        /// </summary>
        protected LicenseNotCompatibleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public LicenseNotCompatibleException()
        {
        }

        /// <summary>
        /// A null message makes Message return the default text.
        /// </summary>
        public LicenseNotCompatibleException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the caught error in InnerException.
        /// </summary>
        public LicenseNotCompatibleException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when settings do not fit the products or licences.
    /// </summary>
    [Serializable]
    public class IncompatibleSettingsException : Exception
    {
        /// <summary>
        /// Deserialization hook; ProductSettingsException is an unrelated type, so a catch for that
        /// one does not cover this one.
        /// </summary>
        protected IncompatibleSettingsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public IncompatibleSettingsException()
        {
        }

        public IncompatibleSettingsException(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException keeps the caught error.
        /// </summary>
        public IncompatibleSettingsException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when no product is added yet.
    /// </summary>
    [Serializable]
    public class NoProductAdded : Exception
    {
        /// <summary>
        /// Deserialization hook; the base restores all the stored data.
        /// </summary>
        protected NoProductAdded(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Default message naming NoProductAdded.
        /// </summary>
        public NoProductAdded()
        {
        }

        public NoProductAdded(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException.
        /// </summary>
        public NoProductAdded(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when an option has no licence.
    /// </summary>
    [Serializable]
    public class LicenseRequired : Exception
    {
        /// <summary>
        /// Rebuilds from info; the option that lacks a licence is not stored, only whatever message
        /// was given.
        /// </summary>
        protected LicenseRequired(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public LicenseRequired()
        {
        }

        /// <summary>
        /// The option id belongs in the message, since the type has no field for it.
        /// </summary>
        public LicenseRequired(String message) : base(message)
        {
        }

        /// <summary>
        /// InnerException takes inner unchanged.
        /// </summary>
        public LicenseRequired(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a licence file can't be created.
    /// </summary>
    [Serializable]
    public class LicenseCreationException : Exception
    {
        /// <summary>
        /// Deserialization hook; nothing beyond the base fields is read.
        /// </summary>
        protected LicenseCreationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Creates the exception with the default message naming the type.
        /// </summary>
        public LicenseCreationException()
        {
        }

        public LicenseCreationException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wrapping the caught error keeps it reachable through InnerException.
        /// </summary>
        public LicenseCreationException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when a robot number is out of range.
    /// </summary>
    [Serializable]
    public class InvalidRobotNumberException : Exception
    {
        /// <summary>
        /// Rebuilds from info; the refused robot number is not a field, so only the message can
        /// carry it.
        /// </summary>
        protected InvalidRobotNumberException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InvalidRobotNumberException()
        {
        }

        /// <summary>
        /// The message is stored as given; null gives the default text.
        /// </summary>
        public InvalidRobotNumberException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught error as InnerException.
        /// </summary>
        public InvalidRobotNumberException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the R&amp;D feature file can't be read.
    /// </summary>
    [Serializable]
    public class RnDFeatureFileParserException : Exception
    {
        /// <summary>
        /// Deserialization hook; the base reads all the stored data, the stack trace included.
        /// </summary>
        protected RnDFeatureFileParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public RnDFeatureFileParserException()
        {
        }

        /// <summary>
        /// The message is where the failing line or entry of the file can be named.
        /// </summary>
        public RnDFeatureFileParserException(String message) : base(message)
        {
        }

        /// <summary>
        /// Wrapping the reader's error keeps its type and stack trace under InnerException.
        /// </summary>
        public RnDFeatureFileParserException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
