/*
 * Holds one integer index as a public mutable field.
 */
using System;
using System.Windows;

namespace CSScriptEvaluatorApi
{
    public class InputData
    {
        public int Index;
    }
	
}
