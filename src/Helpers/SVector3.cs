/*
 * Holds the three components of a Unity Vector3 in a serializable struct so positions can go into
 * saved data and network messages. The implicit conversions both ways let ChessPieceData and
 * HistoryState assign positions directly.
 */
using System;
using UnityEngine;

namespace Helpers
{
    namespace Serializable
    {
        [Serializable]
        public struct SVector3
        {
            public float x;
            public float y;
            public float z;

            public SVector3(Vector3 v)
            {
                x = v.x;
                y = v.y;
                z = v.z;
            }

            public override string ToString()
            {
                return string.Format("[S]Vector3({0}, {1}, {2})", x, y, z);
            }

            public static implicit operator Vector3(SVector3 v)
            {
                return new Vector3(v.x, v.y, v.z);
            }

            public static implicit operator SVector3(Vector3 v)
            {
                return new SVector3(v);
            }
        }
    }
}
