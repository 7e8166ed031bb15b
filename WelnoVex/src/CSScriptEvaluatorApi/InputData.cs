/*
 * Declares a data holder carrying one public integer, Index.
 */
using CSScriptLibrary;
using System;

namespace CSScriptEvaluatorApi
{
    public class InputData
    {
        public int Index;
    }
}
