/*
 * Memberless marker attribute; only public methods carrying exactly this type become WSDL
 * operations.
 */
using System;

namespace Quaravel.Soap
{
    public class SoapMethod : System.Attribute
    {
    }
}
