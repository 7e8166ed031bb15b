/*
 * Exposes one static VascoModel field that any code can read or replace.
 */
using System.Collections.Concurrent;
using JsonFx.Json;
using WelnoVex.Models;

namespace WelnoVex
{
    public class CoreGlobals
    {
        public static Models.VascoModel vascoModel;
    }
}
