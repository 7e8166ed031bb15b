/*
 * Contract for a script object with one method, Hello, which takes a greeting string.
 */
using System;

namespace CSScriptNativeApi
{
    public interface IScript
    {
        void Hello(String greeting);
    }
}
