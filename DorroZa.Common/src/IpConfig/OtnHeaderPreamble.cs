/*
 * Defines the 11-byte preamble that starts both header layouts: a 32-bit signature, a one-byte
 * command and a 6-byte MAC. The constants hold the signature and command codes the header builders
 * place here, plus further 32-bit values. Create(byte[]) and ToByteArray use the same field order
 * and both convert the signature with BitConverter, so they agree with each other in the host's
 * byte order.
 */
using System;


namespace DorroZa.Common.IpConfig
{
  public struct OtnHeaderPreamble
  {
    /// <summary>
    /// Every header builder writes this value into Sign.
    /// </summary>
    public const UInt32 Signature = 0x0E77B43A;

    /// <summary>
    /// Command codes are stored in Cmd, and the builders use Request, IpSet, SetAll and Get.
    /// </summary>
    public const byte Request = 1;
    public const byte Reply = 2;
    public const byte IpSet = 3;
    public const byte SetAll = 8;
    public const byte Get = 9;
    public const byte GetReply = 10;
    
    public const UInt32 RT200 = 0x3AB4770E;
    public const UInt32 LYNX100_STND = 0xAB3890BA;
    public const UInt32 LYNX100_TORRIRIX = 0xF4CD2778;
    public const UInt32 LYNX100_VALLENOR = 0x62F0BC90;
    public const UInt32 LYNX300_STND = 0x207CCC98;
    public const UInt32 LYNX400_STND = 0x208B8010;
    public const UInt32 LYNX500_STND = 0x5489BBC0;
    public const UInt32 LYNX1100_STND = 0x765ABF50;
    public const UInt32 LYNX1300_STND = 0x112233F3;
    public const UInt32 LYNX1400_STND = 0x8956AEAE;
    public const UInt32 VIPER108_STND = 0x98723187;
    public const UInt32 VIPER408_STND = 0x98723189;
    public const UInt32 DDW_225 = 0x4173E5AA;
    public const UInt32 DDW_226 = 0x4173E5AB;
    public const UInt32 LYNX_PLUS = 0x4173E5AC;
    public const UInt32 LYNX_VDSL = 0x4173E5AD;
    public const UInt32 VIPER_12 = 0x4173E5AE;
    public const UInt32 LYNX1400_MIL = 0x7B06FBA9;
    public const UInt32 GENERIC_SIGN = 0x2A5AB625;
    public const UInt32 RF_SWITCH_STND = 0x456FCD23;
    public const UInt32 RF_ROUTER_STND = 0x2F2D4D41;
    public const UInt32 RF_BOTH_STND = 0xEE983CBA;
    public const UInt32 ED_200 = 0xFF34780A;
    public const UInt32 ED_210 = 0xCCAA3456;
    public const UInt32 DDW_220 = 0x7393D490;
    public const UInt32 DDW_221 = 0x7393D491;
    public const UInt32 DDW_222 = 0x7393D492;

    public const UInt32 SYMM_SIGN1 = 0xABBBBD01;
    public const UInt32 SYMM_SIGN2 = 0xABBBBD02;
    public const UInt32 SYMM_SIGN3 = 0xABBBBD03;
    public const UInt32 SYMM_SIGN4 = 0xABBBBD04;
    public const UInt32 SYMM_SIGN5 = 0xABBBBD05;
    public const UInt32 SYMM_SIGN6 = 0xABBBBD06;
    public const UInt32 SYMM_SIGN7 = 0xABBBBD07;
    public const UInt32 SYMM_SIGN8 = 0xABBBBD08;

    public UInt32 Sign;
    public byte Cmd;
    public byte[] Mac;

    /// <summary>
    /// The preamble is 4 signature bytes + 1 command byte + 6 MAC bytes = 11, and both header types
    /// start their own fields at this offset.
    /// </summary>
    public static int MarshalledSize
    {
      get
      {
        return ( 4 + 1 + 6 );
      }
    }

    public static OtnHeaderPreamble Create( )
    {
      OtnHeaderPreamble retVal = new OtnHeaderPreamble
      {
        Sign = 0,
        Cmd = 0,
        Mac = new byte[6]
      };

      return retVal;
    }

    /// <summary>
    /// Reads from offset 0, so data must hold at least 11 bytes. The signature is not compared
    /// against any constant.
    /// </summary>
    public static OtnHeaderPreamble Create( byte[] data )
    {
      OtnHeaderPreamble retVal = Create( );
      byte[] signBytes = new byte[4];

      int offs = 0;

      signBytes[0] = data[offs++];
      signBytes[1] = data[offs++];
      signBytes[2] = data[offs++];
      signBytes[3] = data[offs++];

      retVal.Cmd = data[offs++];

      retVal.Mac[0] = data[offs++];
      retVal.Mac[1] = data[offs++];
      retVal.Mac[2] = data[offs++];
      retVal.Mac[3] = data[offs++];
      retVal.Mac[4] = data[offs++];
      retVal.Mac[5] = data[offs++];

      // BitConverter uses host byte order, so on a little-endian host the bytes 44 33 22 11 give
      // 0x11223344.
      retVal.Sign = BitConverter.ToUInt32( signBytes, 0 );

      return retVal;
    }

    public byte[] ToByteArray( )
    {
      byte[] retVal = new byte[MarshalledSize];
      int offs = 0;
      // This mirrors Create(byte[]): on a little-endian host, 0x11223344 is written as 44 33 22
      // 11.
      byte[] temp = BitConverter.GetBytes( Sign );

      retVal[offs++] = temp[0];
      retVal[offs++] = temp[1];
      retVal[offs++] = temp[2];
      retVal[offs++] = temp[3];

      retVal[offs++] = Cmd;

      // Mac must hold at least six bytes, and any beyond six are not written.
      retVal[offs++] = Mac[0];
      retVal[offs++] = Mac[1];
      retVal[offs++] = Mac[2];
      retVal[offs++] = Mac[3];
      retVal[offs++] = Mac[4];
      retVal[offs++] = Mac[5];

      return retVal;
    }
  }
}
