/*
 * Holds the four components of a Unity Quaternion in a serializable struct so rotations can go
 * into saved data. The implicit conversions both ways let ChessPieceData and HistoryState assign
 * rotations directly.
 */
using System;
using UnityEngine;

namespace Helpers
{
    namespace Serializable
    {
        [Serializable]
        public struct SQuaternion
        {
            public float x;
            public float y;
            public float z;
            public float w;

            public SQuaternion(Quaternion q)
            {
                x = q.x;
                y = q.y;
                z = q.z;
                w = q.w;
            }

            public override string ToString()
            {
                return string.Format("[S]Quaternion({0}, {1}, {2}, {3})", x, y, z, w);
            }

            /// <summary>
            /// Copies the components as they are, with no normalization.
            /// </summary>
            public static implicit operator Quaternion(SQuaternion q)
            {
                return new Quaternion(q.x, q.y, q.z, q.w);
            }

            public static implicit operator SQuaternion(Quaternion q)
            {
                return new SQuaternion(q);
            }
        }
    }
}
