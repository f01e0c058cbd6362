/*
 * Attribute with no data and no restriction on what it can target.
 */
using System;

public class NotImplemented : Attribute
{
}
