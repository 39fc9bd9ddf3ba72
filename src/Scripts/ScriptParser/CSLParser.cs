/*
 * Declares a CSLParser class that has no fields or methods.
 */
using System.Xml.Serialization;
using UnityEngine;

public class CSLParser
{
}
