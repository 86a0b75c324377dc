// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>Helpers for building attribute templates.</summary>
    public static class StringUtils
    {
        /// <summary>
        /// One attribute per definition, holding its default value; objectType, when given,
        /// is the value used for CKA_KEY_TYPE.
        /// </summary>
        public static List<Tuple<IObjectAttribute, ClassAttribute>> GetCreateDefaultAttributes(List<ClassAttribute> definitions, ulong? objectType = null)
        {
            var attributes = new List<Tuple<IObjectAttribute, ClassAttribute>>();
            foreach (ClassAttribute definition in definitions)
            {
                object value = definition.DefaultValue;
                if (objectType.HasValue && definition.Type == (ulong)CKA.CKA_KEY_TYPE)
                {
                    value = objectType.Value;
                }
                attributes.Add(Tuple.Create(CreateAttribute(definition.Type, value), definition));
            }
            return attributes;
        }

        /// <summary>Creates an attribute from a bool, ulong, string or byte[] value.</summary>
        internal static IObjectAttribute CreateAttribute(ulong type, object value)
        {
            var factory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
            switch (value)
            {
                case bool flag:
                    return factory.Create(type, flag);
                case ulong number:
                    return factory.Create(type, number);
                case string text:
                    return factory.Create(type, text);
                case byte[] bytes:
                    return factory.Create(type, bytes);
                default:
                    throw new ArgumentException("Unsupported value for attribute 0x" + type.ToString("X") + ": " + (value?.GetType().Name ?? "null") + ".", nameof(value));
            }
        }
    }
}
