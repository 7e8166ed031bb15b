/*
 * Contract for an object that writes itself to a string and reloads its state from one.
 */
using System;

namespace WelnoVex.Models.Serialization
{
    public interface IZenmerexSerializer
    {
        String Serialize();
        void Deserialize(string data);
    }
}
