/*
 * Decodes one X.509 extension into an array of ExtensionEntry objects, exposed through Entries.
 * The constructor rejects any extension whose OID differs from one table string, and has
 * CryptDecodeObjectEx decode RawData into a native buffer. It then walks the contiguous
 * ExtensionRecord array behind the ValueHeader and copies each record's data into managed objects
 * chosen by its tag. Every value is copied out before LocalFree releases the native buffer, so the
 * entries hold no native pointers.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace SoldeVex
{
    internal sealed class DecodedExtension : X509Extension
    {                   
        /// <summary>
        /// Reuses the source extension's Critical flag. An X509Extension is itself AsnEncodedData,
        /// so its OID and raw bytes flow on to the base constructor.
        /// </summary>
        public DecodedExtension( X509Extension extension )
            : this( extension , extension.Critical )
        {                   
        }                    

        /// <summary>
        /// Throws CryptographicException for an unexpected OID or a failed decode; either way the
        /// native buffer is freed in finally.
        /// </summary>
        public DecodedExtension( AsnEncodedData encodedData , Boolean critical )
            : base( encodedData , critical )
        {                        
            CryptNative.PolicyHeader policy = new CryptNative.PolicyHeader();
            IntPtr decoded = IntPtr.Zero;        
            Int32 size = ConstantTable.GetInt32( 0 );
            List<ExtensionEntry> list = new List<ExtensionEntry>();           

            try 
            {
                if ( this.Oid.Value != StringTable.GetString( 35134 ) )
                {
                    throw new CryptographicException( string.Format( StringTable.GetString( 34924 ) , this.Oid.Value ) );
                }

                // The OID string itself is passed as the structure type. The native side allocates
                // the result and returns its pointer in decoded.
                if ( !CryptDecodeObjectEx( ConstantTable.GetInt32( 1 ) , this.Oid.Value , this.RawData ,
                    this.RawData.Length , ConstantTable.GetInt32( 11 ) , IntPtr.Zero ,
                    out decoded , ref size ) )
                {
                    throw new CryptographicException( Marshal.GetHRForLastWin32Error( ) );
                }

                // The decoded buffer begins with a count and a pointer to the record array.
                CryptNative.ValueHeader header = ( CryptNative.ValueHeader ) Marshal.PtrToStructure( decoded , typeof( CryptNative.ValueHeader ) );

                for ( Int32 index = ConstantTable.GetInt32( 0 ) ; index < header.Count ; index += ConstantTable.GetInt32( 1 ) )
                {
                    // Each record is read at Items plus index times the marshalled record size.
                    // For example, if a record were 24 bytes, index 2 would start 48 bytes past
                    // Items.
                    CryptNative.ExtensionRecord record = ( CryptNative.ExtensionRecord ) Marshal.PtrToStructure( new IntPtr( header.Items.ToInt64() + index * Marshal.SizeOf( typeof( CryptNative.ExtensionRecord ) ) ),
                            typeof( CryptNative.ExtensionRecord ) );

                    Byte[ ] bytes;

                    ExtensionEntry entry = new ExtensionEntry();
                    // The entry is added before its fields are filled, so a record with an unknown
                    // tag still leaves an entry with the default kind.
                    list.Add( entry );

                    // The tag is shifted by a table constant before matching, and each case reads
                    // only the ValueUnion member for that tag. Shifted tags of 3, 5 or anything
                    // above 8 fall to default.
                    switch ( record.Tag - ConstantTable.GetInt32( 1 ) )
                    {
                        case 0:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 1 );
                            entry.Value = new ExtensionValue();
                            // Follows StructPointer to a PolicyHeader, then copies its ANSI OID
                            // and its payload bytes into a new ExtensionValue.
                            policy = ( CryptNative.PolicyHeader ) Marshal.PtrToStructure( record.Value.StructPointer , typeof( CryptNative.PolicyHeader ) );
                            entry.Value.ObjectId = new Oid( Marshal.PtrToStringAnsi( policy.OidPointer ) );
                            entry.Value.Bytes = new Byte[ policy.Payload.Size ];
                            Marshal.Copy( policy.Payload.Data , entry.Value.Bytes , ConstantTable.GetInt32( 0 ) , policy.Payload.Size );
                            break;
                        case 1:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 7 );
                            entry.Text = Marshal.PtrToStringUni( record.Value.TextPointer );
                            break;
                        case 2:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 9 );
                            entry.AltText = Marshal.PtrToStringUni( record.Value.AltTextPointer );
                            break;
                        case 4:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 10 );
                            bytes = new Byte[ record.Value.BlobValue.Size ];
                            Marshal.Copy( record.Value.BlobValue.Data , bytes , ConstantTable.GetInt32( 0 ) , bytes.Length );
                            // The blob is copied into a managed array first, because
                            // X500DistinguishedName needs managed bytes and the native memory is
                            // freed after the loop.
                            entry.DistinguishedName = new X500DistinguishedName( bytes );
                            break;
                        case 6:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 15 );
                            // Stores the string in AltText, the same property that case 2 uses, so
                            // only Kind tells the two apart.
                            entry.AltText = Marshal.PtrToStringUni( record.Value.NamePointer );
                            break;
                        case 7:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 16 );
                            entry.RawBytes = new Byte[ record.Value.AltBlob.Size ];
                            Marshal.Copy( record.Value.AltBlob.Data , entry.RawBytes , ConstantTable.GetInt32( 0 ) , entry.RawBytes.Length );
                            break;
                        case 8:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 17 );
                            entry.ObjectId = new Oid( Marshal.PtrToStringAnsi( record.Value.AnsiPointer ) );
                            break;
                        default:
                            entry.Kind = ( ExtensionKind ) ConstantTable.GetInt32( 0 );
                            break;
                    }
                }

                // Entries is assigned only after every record has been decoded.
                Entries = list.ToArray();
                return;
            }    
            finally
            {
                // decoded stays zero if the native call never returned a buffer, so LocalFree runs
                // only on memory that the call allocated.
                if ( decoded != IntPtr.Zero )
                {
                    CryptNative.LocalFree( decoded );
                }
            }
        }
        
        private ExtensionEntry[ ] entries;
        public ExtensionEntry[ ] Entries
        {
            get 
            {
                return entries;
            }
            private set 
            {
                entries = value;
            }
        }

        /// <summary>
        /// CharSet.Ansi marshals structType as an ANSI string, which matches the constructor
        /// passing Oid.Value.
        /// </summary>
        [DllImport( "Crypt32.dll", EntryPoint = "CryptDecodeObjectEx", CharSet = CharSet.Ansi, SetLastError = true )]
        private static extern Boolean CryptDecodeObjectEx( Int32 encodingType , String structType , Byte[ ] encoded , Int32 encodedLength , Int32 flags , IntPtr decodeParams , out IntPtr decoded , ref Int32 decodedLength );
    }
}
