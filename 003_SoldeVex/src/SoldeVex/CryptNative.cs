/*
 * Wraps Crypt32 message and encoding functions through P/Invoke so managed code can open an
 * encoded message as a native handle, read its parameters, pass it control data, and encode
 * structures to bytes. Callers get a handle from OpenDecodeMessage or OpenSignedMessage. They pass
 * it to GetMessageParam, GetMessageParamSized, UpdateMessage or ApplyMessageControl, then release
 * it with CloseMessage. EncodeObject marshals a managed struct into unmanaged memory, lets
 * CryptEncodeObjectEx allocate the output, copies that out and frees both buffers. SerializeBlob
 * builds a StringParams around a data blob and hands it to EncodeObject. Every numeric flag, type
 * and index argument comes from ConstantTable, so what each native call does depends on those
 * values.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;

namespace SoldeVex
{
    internal sealed class CryptNative 
    {
        /// <summary>
        /// Mirrors a native length-plus-pointer blob: Size is the byte count at Data. The struct
        /// frees nothing, so whoever set Data keeps ownership of that memory.
        /// </summary>
        public struct CryptBlob
        {
            public int Size;
            public IntPtr Data;
        }
        public struct CertificateInfo
        {
            public string Identifier;
            public string Value;
            public CryptBlob Blob; 
            public int Flags;             
            public IntPtr Handle;
        }
        /// <summary>
        /// Parameter block that UpdateMessage passes to CryptMsgControl. StructSize must hold the
        /// marshalled size of this struct before the call, and Blob describes the caller's pinned
        /// data.
        /// </summary>
        public struct EncodeParams
        {
            public int StructSize;
            public int Options;  
            public CryptBlob Blob;     
        }
        public struct StringParams
        {
            public string Text;
            public int Kind;
            public IntPtr Handle;
        }
        /// <summary>
        /// Read from the start of a CryptDecodeObjectEx result in DecodedExtension: Count records
        /// laid out back to back, starting at Items.
        /// </summary>
        public struct ValueHeader
        {
            public int Count;
            public IntPtr Items;
        }
        /// <summary>
        /// One decoded record; Tag decides which ValueUnion member holds meaningful data.
        /// </summary>
        public struct ExtensionRecord
        {
            public int Tag;
            public ValueUnion Value;
        }
        
        /// <summary>
        /// All members overlap at offset zero, so only the member that matches the record's Tag may
        /// be read. Reading a pointer member when the record holds a blob gives the blob's leading
        /// size bytes instead of an address.
        /// </summary>
        [StructLayout( LayoutKind.Explicit )]
        public struct ValueUnion
        {
            [FieldOffset( 0 )]
            public IntPtr StructPointer;
            [FieldOffset( 0 )]
            public IntPtr TextPointer;
            [FieldOffset( 0 )]
            public IntPtr AltTextPointer;
            [FieldOffset( 0 )]
            public CryptBlob BlobValue;
            [FieldOffset( 0 )]
            public IntPtr NamePointer;
            [FieldOffset( 0 )]
            public CryptBlob AltBlob;           
            [FieldOffset( 0 )]
            public IntPtr AnsiPointer;       
        }
        /// <summary>
        /// Target of ValueUnion.StructPointer for the first tag case in DecodedExtension: a pointer
        /// to an ANSI OID string, followed by a payload blob.
        /// </summary>
        public struct PolicyHeader
        {
            public IntPtr OidPointer; 
            public CryptBlob Payload;
        }
        /// <summary>
        /// These values are passed to CryptMsgGetParam as the native parameter type through
        /// GetMessageParam and GetMessageParamSized.
        /// </summary>
        public enum MessageParam
        {
            SignerCount = 11,
            SignerInfo = 12,
            ContentInfo = 27,
            ContentSize = 28,
            Attributes = 29
        }
        /// <summary>
        /// EncodeObject casts these to an IntPtr and passes it as a predefined structure type to
        /// CryptEncodeObjectEx, not as a pointer to an OID string.
        /// </summary>
        public enum EncodingType
        {
            Primary = 18,
            Secondary = 22
        }

        [DllImport( "Crypt32.dll", EntryPoint = "CryptMsgOpenToDecode", SetLastError = true )]
        private static extern IntPtr CryptMsgOpenToDecode( int encodingType, int flags, int messageType, IntPtr cryptProvider, IntPtr recipientInfo, IntPtr streamInfo );

        [DllImport( "Crypt32.dll", EntryPoint = "CryptMsgUpdate", SetLastError = true )]
        private static extern Boolean CryptMsgUpdate( IntPtr message, Byte[] data, int dataLength, Boolean final );

        [DllImport( "Crypt32.dll", EntryPoint = "CryptEncodeObjectEx", SetLastError = true )]
        private static extern Boolean CryptEncodeObjectEx( int encodingType, IntPtr structType, IntPtr structInfo, int flags, IntPtr encodeParams, out IntPtr encoded, ref int encodedLength );

        [DllImport( "Crypt32.dll", EntryPoint = "CryptMsgGetParam", SetLastError = true )]
        private static extern Boolean CryptMsgGetParam( IntPtr message, int paramType, int index, Byte[] data, ref int dataLength );

        [DllImport( "Crypt32.dll", EntryPoint = "CryptMsgControl", SetLastError = true )]
        private static extern Boolean CryptMsgControl( IntPtr message, int flags, int controlType, IntPtr controlParams );

        /// <summary>
        /// Declared without SetLastError, and CloseMessage ignores its return value.
        /// </summary>
        [DllImport( "Crypt32.dll", EntryPoint = "CryptMsgClose" )]
        private static extern Boolean  CryptMsgClose( IntPtr message);
        
        /// <summary>
        /// Frees the output pointers returned by CryptEncodeObjectEx in EncodeObject and by
        /// CryptDecodeObjectEx in DecodedExtension.
        /// </summary>
        [DllImport( "Kernel32.dll", EntryPoint = "LocalFree", SetLastError = true )]
        public static extern IntPtr LocalFree( IntPtr memory );

        /// <summary>
        /// Opens a decode handle and feeds the whole encoded buffer to it in one CryptMsgUpdate
        /// call, with the final flag taken from a table comparison. detached chooses which table
        /// value becomes the open flags. The caller owns the returned handle and must pass it to
        /// CloseMessage.
        /// </summary>
        public static IntPtr OpenDecodeMessage( byte[] encoded, Boolean detached )
        {
            IntPtr message = CryptMsgOpenToDecode( ConstantTable.GetInt32( 4 ), ( detached ? ConstantTable.GetInt32( 6 ) : ConstantTable.GetInt32( 0 ) ), ConstantTable.GetInt32( 0 ), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero );

            if ( message == IntPtr.Zero )
            {
                // The error is read right after the failing call, before any other interop call
                // can overwrite it.
                throw new CryptographicException( Marshal.GetHRForLastWin32Error() );
            }

            if ( !CryptMsgUpdate( message, encoded, encoded.Length, ConstantTable.GetInt32( 1 ) != 0 ) )
            {
                // The error is captured before CloseMessage, because closing could replace the
                // last Win32 error. The handle is closed so that a failed update does not leak it.
                Int32 error = Marshal.GetHRForLastWin32Error();
                CloseMessage( message );
                throw new CryptographicException( error );
            }

            return message;
        }

        /// <summary>
        /// Encodes the SignedCms and reopens its bytes natively, carrying over its Detached
        /// setting.
        /// </summary>
        public static IntPtr OpenSignedMessage( SignedCms cms )
        {
            return OpenDecodeMessage( cms.Encode(), cms.Detached );
        }

        /// <summary>
        /// Zero handles are ignored, so cleanup code can call this even when opening never
        /// succeeded.
        /// </summary>
        public static void CloseMessage( IntPtr message )
        {
            if ( message != IntPtr.Zero )
            {
                CryptMsgClose( message );
            }
        }

        /// <summary>
        /// Turns a managed struct into native encoded bytes. value is copied into a fresh HGlobal
        /// buffer, CryptEncodeObjectEx allocates the output and writes its length into size, and
        /// the bytes are copied into a managed array before LocalFree. value's layout must match
        /// what the native structure type expects. On failure a CryptographicException is thrown,
        /// and the input buffer is still released.
        /// </summary>
        public static Byte[ ] EncodeObject( EncodingType type, object value )
        {
            IntPtr structType = ( IntPtr ) ( int ) type;
            IntPtr buffer = IntPtr.Zero;
            Int32 size = ConstantTable.GetInt32( 0 );
            Byte[ ] result = new Byte[ ConstantTable.GetInt32( 0 ) ];
            IntPtr encoded;
            // Records whether StructureToPtr finished, so DestroyStructure runs only on a buffer
            // that really holds marshalled fields.
            Boolean marshalled = false;

            try
            {
                buffer = Marshal.AllocHGlobal( Marshal.SizeOf( value ) );
                Marshal.StructureToPtr( value, buffer, ConstantTable.GetInt32( 0 ) != 0 );
                marshalled = true;

                if ( !CryptEncodeObjectEx( ConstantTable.GetInt32( 4 ), structType, buffer, ConstantTable.GetInt32( 11 ), IntPtr.Zero, out encoded, ref size ) )
                {
                    throw new CryptographicException( Marshal.GetHRForLastWin32Error() );
                }

                // size now holds the encoded length written by the native call.
                result = new Byte[ size ];
                Marshal.Copy( encoded, result, ConstantTable.GetInt32( 0 ), size );
                LocalFree( encoded );
            }
            finally
            {
                if ( buffer != IntPtr.Zero )
                {
                    // Strings and other references marshalled into the buffer are released first.
                    if ( marshalled )
                    {
                        Marshal.DestroyStructure( buffer, value.GetType() );
                    }
                    Marshal.FreeHGlobal( buffer );
                }
            }

            return result;
        }

        public static byte[] GetMessageParam( IntPtr message , MessageParam param ) 
        {
            return GetMessageParamSized( message , param , ConstantTable.GetInt32( 0 ) );
        }

        /// <summary>
        /// Uses the two-call pattern. The first call passes an empty array so that the native side
        /// reports the needed length in size; a buffer of that length is then allocated and filled.
        /// index selects the item for indexed parameters such as SignerInfo.
        /// </summary>
        public static byte[ ] GetMessageParamSized( IntPtr message , MessageParam param , Int32 index )
        {
            Int32 size = ConstantTable.GetInt32( 0 );
            Byte[ ] empty = new Byte[ ConstantTable.GetInt32( 0 ) ];

            // A failed sizing call is tolerated only when the last error equals the table value
            // checked here. Any other failure aborts before a buffer is allocated.
            if ( CryptMsgGetParam( message , ( Int32 ) param , index , empty , ref size ) == false && Marshal.GetLastWin32Error() != ConstantTable.GetInt32( 22 ) ) 
            {
                throw new CryptographicException( Marshal.GetHRForLastWin32Error() );
            }

            Byte[ ] data = new Byte[ size ];

            if ( CryptMsgGetParam( message , ( Int32 ) param , index , data , ref size ) == false )
            {
               throw new CryptographicException( Marshal.GetHRForLastWin32Error() );
            }

           return data;
        }

        /// <summary>
        /// Pins data and an EncodeParams that points at it, then passes the address of the params
        /// to CryptMsgControl with a control type from ConstantTable. Both pins must last until the
        /// native call returns, because the native side reads through the raw addresses. The
        /// finally block frees whichever handles were allocated, even if the call throws.
        /// </summary>
        public static void UpdateMessage( IntPtr message , Byte[ ] data ) 
        {
            // Default GCHandles report IsAllocated as false, which lets the finally block tell
            // which pins actually happened.
            GCHandle dataHandle = new GCHandle( ) , paramsHandle = new GCHandle( );
            EncodeParams parameters;
            CryptBlob blob;

            try
            {  
                dataHandle = GCHandle.Alloc( data , GCHandleType.Pinned );

                blob = new CryptBlob( );
                blob.Size = data.Length;
                blob.Data = dataHandle.AddrOfPinnedObject( );

                parameters = new EncodeParams( );
                // All fields are set before the struct is pinned. GCHandle.Alloc pins a boxed
                // copy, so any later change to parameters would not reach the native side.
                parameters.StructSize = Marshal.SizeOf( parameters );
                parameters.Options = ConstantTable.GetInt32( 0 );
                parameters.Blob = blob;
                paramsHandle = GCHandle.Alloc( parameters , GCHandleType.Pinned );

                if ( CryptMsgControl( message , ConstantTable.GetInt32( 0 ) , ConstantTable.GetInt32( 16 ) , paramsHandle.AddrOfPinnedObject( ) ) == false ) 
                {
                    throw new CryptographicException( Marshal.GetHRForLastWin32Error( ) );
                }                
            }
            finally 
            {
                if ( dataHandle.IsAllocated )
                {
                    dataHandle.Free( );
                }
                
                if ( paramsHandle.IsAllocated )
                {
                    paramsHandle.Free( );
                }
            }
        }      
        
        /// <summary>
        /// Pins data, wraps it in a CryptBlob, pins a boxed copy of that blob and passes its
        /// address to CryptMsgControl. The control type differs from UpdateMessage's, and the
        /// parameter is the bare blob rather than an EncodeParams wrapper. The handles are freed in
        /// the reverse order of pinning.
        /// </summary>
        public static void ApplyMessageControl( IntPtr message , Byte[ ] data ) 
        {
            CryptBlob blob;
            GCHandle dataHandle = GCHandle.Alloc( data , GCHandleType.Pinned );

            blob = new CryptBlob();
            blob.Size = data.Length;
            blob.Data = dataHandle.AddrOfPinnedObject();

            // The boxed blob holds the pinned data address, so dataHandle must stay allocated for
            // at least as long as this handle.
            GCHandle blobHandle = GCHandle.Alloc( blob , GCHandleType.Pinned );

            try
            {
                if ( CryptMsgControl( message , ConstantTable.GetInt32( 0 ) , ConstantTable.GetInt32( 25 ) , blobHandle.AddrOfPinnedObject( ) ) == false ) 
                {
                    throw new CryptographicException( Marshal.GetHRForLastWin32Error( ) );
                }                    
            }
            finally 
            {
                if ( blobHandle.IsAllocated )
                {
                    blobHandle.Free( );
                }

                if ( dataHandle.IsAllocated )
                {
                    dataHandle.Free( );
                }
            }
        }

        /// <summary>
        /// Encodes data as a StringParams whose Handle points to an unmanaged CryptBlob describing
        /// the pinned bytes; Text and Kind come from the tables. The blob memory and the pin must
        /// stay valid for the whole EncodeObject call. That is why both are released only in the
        /// finally block, after the call returns.
        /// </summary>
        public static Byte[ ] SerializeBlob( Byte[ ] data )
        {
            CryptBlob blob = new CryptBlob();
            StringParams parameters = new StringParams();
            GCHandle dataHandle = GCHandle.Alloc( data , GCHandleType.Pinned );
            IntPtr blobPointer = IntPtr.Zero;
            Byte[ ] result = new Byte[ ConstantTable.GetInt32( 0 ) ];

            try
            {
                blob.Size = data.Length;
                blob.Data = dataHandle.AddrOfPinnedObject();

                blobPointer = Marshal.AllocHGlobal( Marshal.SizeOf( blob ) );
                // The blob is copied into unmanaged memory because StringParams.Handle is a raw
                // pointer, and the address of a managed local would not stay fixed.
                Marshal.StructureToPtr( blob, blobPointer, ConstantTable.GetInt32( 0 ) != 0 );

                parameters.Text = StringTable.GetString( 34935 );
                parameters.Kind = ConstantTable.GetInt32( 1 );
                parameters.Handle = blobPointer;

                // EncodeObject marshals parameters, Text included as a native string, and releases
                // that string itself through DestroyStructure.
                result = EncodeObject( ( EncodingType ) ConstantTable.GetInt32( 28 ), parameters );
            }
            finally
            {
                if ( blobPointer != IntPtr.Zero )
                {
                    Marshal.FreeHGlobal( blobPointer );
                }

                if ( dataHandle.IsAllocated )
                {
                    dataHandle.Free();
                }
            }

            return result;
        }        
    }
}
