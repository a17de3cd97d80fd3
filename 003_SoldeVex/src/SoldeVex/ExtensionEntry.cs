/*
 * Holds one decoded extension item, where Kind says which of the other properties was filled. All
 * other properties start as null except RawBytes, which starts as an empty array. DecodedExtension
 * creates one entry per native record and sets only the properties that belong to that record's
 * tag.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SoldeVex
{
    internal sealed class ExtensionEntry 
    {
        
        /// <summary>
        /// DecodedExtension sets this from a table constant for each tag. An entry built with the
        /// parameterless constructor keeps the enum's zero value until this is assigned.
        /// </summary>
        private ExtensionKind kind;
        public ExtensionKind Kind
        {
            get 
            {
                return kind;
            }
            set 
            {
                kind = value;
            }
        }
        
        /// <summary>
        /// Filled only for the case that carries both an OID and a payload; otherwise it stays
        /// null.
        /// </summary>
        private ExtensionValue value;
        public ExtensionValue Value
        {
            get 
            {
                return this.value;
            }
            set 
            {
                this.value = value;
            }
        }
        
        private string text;
        public string Text
        {
            get 
            {
                return text;
            }
            set 
            {
                text = value;
            }
        }
        
        /// <summary>
        /// Two different tag cases in DecodedExtension write here, so read Kind to tell which one
        /// it came from.
        /// </summary>
        private string altText;
        public string AltText
        {
            get 
            {
                return altText;
            }
            set 
            {
                altText = value;
            }
        }
        
        private X500DistinguishedName distinguishedName;
        public X500DistinguishedName DistinguishedName
        {
            get 
            {
                return distinguishedName;
            }
            set 
            {
                distinguishedName = value;
            }
        }
        
        private string tag;
        public string Tag
        {
            get 
            {
                return tag;
            }
            set 
            {
                tag = value;
            }
        }
        
        /// <summary>
        /// Not null after construction, so Length can be read without a null check unless a caller
        /// later sets this to null.
        /// </summary>
        private byte[] rawBytes;
        public byte[] RawBytes
        {
            get 
            {
                return rawBytes;
            }
            set 
            {
                rawBytes = value;
            }
        }        
        
        private Oid objectId;
        public Oid ObjectId
        {
            get 
            {
                return objectId;
            }
            set 
            {
                objectId = value;
            }
        }

        /// <summary>
        /// RawBytes gets a new empty array, so each entry owns its own array.
        /// </summary>
        public ExtensionEntry()
        {
            Value = null;
            Text = null;
            AltText = null;
            DistinguishedName = null;
            Tag = null;
            RawBytes = new byte[ ConstantTable.GetInt32( 0 ) ];
            ObjectId = null;
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the defaults are in place before Kind
        /// is set.
        /// </summary>
        public ExtensionEntry( ExtensionKind kind ) : this()
        {
            Kind = kind;
        }
    }
}
