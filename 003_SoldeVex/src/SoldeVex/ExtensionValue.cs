/*
 * Carries an OID together with the raw bytes that belong to it, both copied out of a native
 * structure so that no native pointers are kept. DecodedExtension fills both properties for its
 * policy-style entries.
 */
using System;
using System.Security.Cryptography;

namespace SoldeVex
{
    internal sealed class ExtensionValue 
    {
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

        private Byte[ ] bytes;
        public Byte[ ] Bytes
        {
            get 
            {
                return bytes;
            }
            set 
            {
                bytes = value;
            }
        }
    }
}
