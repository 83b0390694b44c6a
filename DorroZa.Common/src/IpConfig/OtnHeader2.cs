/*
 * Builds and parses a second 48-byte header that shares the 11-byte OtnHeaderPreamble and carries
 * hostname, gateway, location and port fields. Create() allocates each field at its wire size.
 * ToByteArray and Create(byte[]) walk the same field order with a running offset. CreateSet fills
 * a SetAll command, using Pad to fit the text fields to their fixed widths.
 */
using System.Linq;

using System.Net;
using System.Text;

namespace DorroZa.Common.IpConfig
{
  /// <summary>
  /// As a struct holding array references, copies share the same field arrays, and a default
  /// instance has null arrays.
  /// </summary>
  public struct OtnHeader2
  {
    public OtnHeaderPreamble Preamble;
    public byte[] Hostname;
    public byte[] GatewayIp;
    public byte[] Location;
    public byte[] PortParam;
    public byte[] Padding;

    public static OtnHeader2 Create( )
    {
      OtnHeader2 retVal = new OtnHeader2( );

      retVal.Preamble = new OtnHeaderPreamble( ) {
        Sign = 0,
        Cmd = 0,
        Mac = new byte[6]
      };

      retVal.Hostname = new byte[10];
      retVal.GatewayIp = new byte[4];
      retVal.Location = new byte[12];
      retVal.PortParam = new byte[8];
      retVal.Padding = new byte[3];

      return retVal;
    }

    public static int MarshalledSize
    {
      get
      {
        // The fields take 10+4+12+8+3 = 37 bytes, and the 11-byte preamble brings the total to 48,
        // the same as OtnHeader.
        return ( 10 + 4 + 12 + 8 + 3 + 
                 OtnHeaderPreamble.MarshalledSize );
      }
    }

    public byte[] ToByteArray( )
    {
      byte[] retVal = new byte[MarshalledSize];
      byte[] preambleBytes = Preamble.ToByteArray( );
      int offs = 0;

      foreach( byte b in preambleBytes )
      {
        retVal[offs++] = b;
      }

      // Offsets after the preamble are: Hostname 11–20, GatewayIp 21–24, Location 25–36, PortParam
      // 37–44 and Padding 45–47.
      for( int i = 0; i < 10; i++ )
      {
        retVal[offs++] = Hostname[i];
      }

      retVal[offs++] = GatewayIp[0];
      retVal[offs++] = GatewayIp[1];
      retVal[offs++] = GatewayIp[2];
      retVal[offs++] = GatewayIp[3];

      for( int i = 0; i < 12; i++ )
      {
        retVal[offs++] = Location[i];
      }

      for( int i = 0; i < 8; i++ )
      {
        retVal[offs++] = PortParam[i];
      }

      retVal[offs++] = Padding[0];
      retVal[offs++] = Padding[1];
      retVal[offs++] = Padding[2];

      return retVal;
    }

    /// <summary>
    /// Reads the layout ToByteArray writes. Data needs at least 48 bytes or an
    /// IndexOutOfRangeException is thrown.
    /// </summary>
    public static OtnHeader2 Create( byte[] data )
    {
      OtnHeader2 retVal = Create( );

      retVal.Preamble = OtnHeaderPreamble.Create( data );
      int offs = OtnHeaderPreamble.MarshalledSize;

      for( int i = 0; i < 10; i++ )
      {
        retVal.Hostname[i] = data[offs++];
      }

      retVal.GatewayIp[0] = data[offs++];
      retVal.GatewayIp[1] = data[offs++];
      retVal.GatewayIp[2] = data[offs++];
      retVal.GatewayIp[3] = data[offs++];

      for( int i = 0; i < 12; i++ )
      {
        retVal.Location[i] = data[offs++];
      }

      for( int i = 0; i < 8; i++ )
      {
        retVal.PortParam[i] = data[offs++];
      }

      retVal.Padding[0] = data[offs++];
      retVal.Padding[1] = data[offs++];
      retVal.Padding[2] = data[offs++];

      return retVal;
    }

    public static OtnHeader2 CreateSet( MacAddress mac, string hostname, IPAddress gatewayAddress,
                                        string location )
    {
      OtnHeader2 retVal = Create( );

      retVal.Preamble.Sign = OtnHeaderPreamble.Signature;
      retVal.Preamble.Cmd = OtnHeaderPreamble.SetAll;

      // An IPv4 gateway gives the four bytes that get serialized. PortParam is left zeroed.
      retVal.GatewayIp = gatewayAddress.GetAddressBytes( );
      // Text is ASCII-encoded and then fitted to width. "gate1" (5 bytes) gets five zero bytes
      // appended, while a 14-character name keeps only its first 10. A null string throws
      // ArgumentNullException.
      retVal.Hostname = Pad( Encoding.ASCII.GetBytes( hostname ), 10 );
      retVal.Location = Pad( Encoding.ASCII.GetBytes( location ), 12 );
      retVal.Preamble.Mac = mac.RawBytes.ToArray( );

      return retVal;
    }
    
    /// <summary>
    /// Returns bytes zero-filled or truncated to size. When the length already equals size, the
    /// same array instance comes back rather than a copy, so later edits affect both.
    /// </summary>
    public static byte[] Pad( byte[] bytes, int size )
    {
      if( bytes.Length < size )
      {
        return bytes.Concat( new byte[size - bytes.Length] ).ToArray( );
      }
      else
      {
        if( bytes.Length > size )
        {
          return bytes.Take( size ).ToArray( );
        }
        else
        {
          return bytes;
        }
      }
    }
  }
}
