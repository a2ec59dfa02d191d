// Replacement of the runtime library Galveto.MessagePack: the format's marker bytes and masks.
namespace Galveto.MessagePack;

public static class MessagePackTypes
{
    public const byte PositiveFixIntFirst = 0x00;
    public const byte PositiveFixIntTypeMask = 0x80;
    public const byte FixMapFirst = 0x80;
    public const byte FixMapTypeMask = 0xf0;
    public const byte FixMapValueMask = 0x0f;
    public const byte FixArrayFirst = 0x90;
    public const byte FixArrayTypeMask = 0xf0;
    public const byte FixArrayValueMask = 0x0f;
    public const byte FixStrFirst = 0xa0;
    public const byte FixStrTypeMask = 0xe0;
    public const byte FixStrValueMask = 0x1f;
    public const byte Nil = 0xc0;
    public const byte False = 0xc2;
    public const byte True = 0xc3;
    public const byte Bin8 = 0xc4;
    public const byte Bin16 = 0xc5;
    public const byte Bin32 = 0xc6;
    public const byte Ext8 = 0xc7;
    public const byte Float32 = 0xca;
    public const byte Float64 = 0xcb;
    public const byte UInt8 = 0xcc;
    public const byte UInt16 = 0xcd;
    public const byte UInt32 = 0xce;
    public const byte UInt64 = 0xcf;
    public const byte Int8 = 0xd0;
    public const byte Int16 = 0xd1;
    public const byte Int32 = 0xd2;
    public const byte Int64 = 0xd3;
    public const byte FixExt4 = 0xd6;
    public const byte FixExt8 = 0xd7;
    public const byte Str8 = 0xd9;
    public const byte Str16 = 0xda;
    public const byte Str32 = 0xdb;
    public const byte Array16 = 0xdc;
    public const byte Array32 = 0xdd;
    public const byte Map16 = 0xde;
    public const byte Map32 = 0xdf;
    public const byte NegativeFixIntFirst = 0xe0;
    public const byte NegativeFixIntTypeMask = 0xe0;
}
