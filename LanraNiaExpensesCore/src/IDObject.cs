/*
 * Generates integer IDs for the core's entities and reserves 0 as the empty ID, which a shared
 * placeholder object reports.
 */
using System;
using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class IDServer
    {
        static Random s_random = new Random();

        public static int GenerateID()
        {
            // Takes the tick count modulo the constant, shifts it right by 20 bits (a division by
            // 1,048,576), casts the result to int and adds a random value from 0 to 99,999. Calls
            // made within the same tick differ only by the random part.
            return (int)((DateTime.Now.Ticks % 1000000000000000) >> 20) + s_random.Next(100000);
        }

        // THE EMPTY ID
        public const int EMPTY_ID = 0;
    }

    public sealed class EmptyObject : IDObject
    {
        /// <summary>
        /// A single shared instance whose ID is always EMPTY_ID.
        /// </summary>
        public static EmptyObject Instance = new EmptyObject();

        #region IDObject Members

        public int ID
        {
            get { return IDServer.EMPTY_ID; }
        }

        #endregion
    }
}
