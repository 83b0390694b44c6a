/*
 * Builds and parses a fixed 48-byte header. It consists of an 11-byte OtnHeaderPreamble followed
 * by address, version, ring and padding fields, each a fixed-size byte array. Create() allocates
 * every array at its wire size. The factory methods start from Create() and overwrite only the
 * preamble and the fields their command uses. ToByteArray and Create(byte[]) walk the same field
 * order with a running offset, so a header written by one reads back unchanged through the other.
 */
using System.Linq;

using System.Net;
using System.Text;

namespace DorroZa.Common.IpConfig
{
  /// <summary>
  /// As a struct holding array references, copying a value copies the references, so copies share
  /// and mutate the same field arrays. A default-constructed instance has null arrays, and
  /// ToByteArray on it throws, so start from Create().
  /// </summary>
  public struct OtnHeader
  {
    public OtnHeaderPreamble Preamble;
    public byte[] Ip;
    public byte[] IpMask;
    public byte[] NewMac;
    public byte[] NewIp;
    public byte[] NewIpMask;
    public byte[] SwVersion;
    public byte[] RingParam;
    public byte[] IpTmp;
    public byte[] Padding;

    public static OtnHeader Create( )
    {
      OtnHeader retVal = new OtnHeader( );

      retVal.Preamble = new OtnHeaderPreamble( ) {
        Sign = 0,
        Cmd = 0,
        Mac = new byte[6]
      };

      // These lengths must match the per-field counts in MarshalledSize and the index ranges
      // walked by ToByteArray and Create(byte[]).
      retVal.Ip = new byte[4];
      retVal.IpMask = new byte[4];
      retVal.NewMac = new byte[6];
      retVal.NewIp = new byte[4];
      retVal.NewIpMask = new byte[4];
      retVal.SwVersion = new byte[4];
      retVal.RingParam = new byte[4];
      retVal.IpTmp = new byte[4];
      retVal.Padding = new byte[3];

      return retVal;
    }

    public static int MarshalledSize
    {
      get
      {
        // The field widths sum to 4+4+6+4+4+4+4+4+3 = 37, and the 11-byte preamble brings the
        // total to 48.
        return ( 4 + 4 + 6 + 4 + 4 + 4 + 4 + 4 + 3 + 
                 OtnHeaderPreamble.MarshalledSize );
      }
    }

    /// <summary>
    /// Writes the preamble first, then each field in declaration order at a running offset. An
    /// array shorter than its wire length throws IndexOutOfRangeException, and bytes beyond that
    /// length are ignored.
    /// </summary>
    public byte[] ToByteArray( )
    {
      byte[] retVal = new byte[MarshalledSize];
      byte[] preambleBytes = Preamble.ToByteArray( );
      int offs = 0;

      foreach( byte b in preambleBytes )
      {
        retVal[offs++] = b;
      }

      // Byte offsets after the 11 preamble bytes are: Ip 11–14, IpMask 15–18, NewMac 19–24, NewIp
      // 25–28, NewIpMask 29–32, SwVersion 33–36, RingParam 37–40, IpTmp 41–44 and Padding 45–47.
      retVal[offs++] = Ip[0];
      retVal[offs++] = Ip[1];
      retVal[offs++] = Ip[2];
      retVal[offs++] = Ip[3];

      retVal[offs++] = IpMask[0];
      retVal[offs++] = IpMask[1];
      retVal[offs++] = IpMask[2];
      retVal[offs++] = IpMask[3];

      retVal[offs++] = NewMac[0];
      retVal[offs++] = NewMac[1];
      retVal[offs++] = NewMac[2];
      retVal[offs++] = NewMac[3];
      retVal[offs++] = NewMac[4];
      retVal[offs++] = NewMac[5];

      retVal[offs++] = NewIp[0];
      retVal[offs++] = NewIp[1];
      retVal[offs++] = NewIp[2];
      retVal[offs++] = NewIp[3];

      retVal[offs++] = NewIpMask[0];
      retVal[offs++] = NewIpMask[1];
      retVal[offs++] = NewIpMask[2];
      retVal[offs++] = NewIpMask[3];

      retVal[offs++] = SwVersion[0];
      retVal[offs++] = SwVersion[1];
      retVal[offs++] = SwVersion[2];
      retVal[offs++] = SwVersion[3];

      retVal[offs++] = RingParam[0];
      retVal[offs++] = RingParam[1];
      retVal[offs++] = RingParam[2];
      retVal[offs++] = RingParam[3];

      retVal[offs++] = IpTmp[0];
      retVal[offs++] = IpTmp[1];
      retVal[offs++] = IpTmp[2];
      retVal[offs++] = IpTmp[3];

      retVal[offs++] = Padding[0];
      retVal[offs++] = Padding[1];
      retVal[offs++] = Padding[2];

      return retVal;
    }

    /// <summary>
    /// Parses the layout ToByteArray writes. Data needs at least 48 bytes: a shorter buffer throws
    /// IndexOutOfRangeException and extra trailing bytes are ignored. The signature and command are
    /// not checked here.
    /// </summary>
    public static OtnHeader Create( byte[] data )
    {
      // Create() runs first so the field arrays exist before they are filled in place; field reads
      // then begin at offset 11.
      OtnHeader retVal = Create( );
      
      retVal.Preamble = OtnHeaderPreamble.Create( data );
      int offs = OtnHeaderPreamble.MarshalledSize;

      retVal.Ip[0] = data[offs++];
      retVal.Ip[1] = data[offs++];
      retVal.Ip[2] = data[offs++];
      retVal.Ip[3] = data[offs++];

      retVal.IpMask[0] = data[offs++];
      retVal.IpMask[1] = data[offs++];
      retVal.IpMask[2] = data[offs++];
      retVal.IpMask[3] = data[offs++];

      retVal.NewMac[0] = data[offs++];
      retVal.NewMac[1] = data[offs++];
      retVal.NewMac[2] = data[offs++];
      retVal.NewMac[3] = data[offs++];
      retVal.NewMac[4] = data[offs++];
      retVal.NewMac[5] = data[offs++];

      retVal.NewIp[0] = data[offs++];
      retVal.NewIp[1] = data[offs++];
      retVal.NewIp[2] = data[offs++];
      retVal.NewIp[3] = data[offs++];

      retVal.NewIpMask[0] = data[offs++];
      retVal.NewIpMask[1] = data[offs++];
      retVal.NewIpMask[2] = data[offs++];
      retVal.NewIpMask[3] = data[offs++];

      retVal.SwVersion[0] = data[offs++];
      retVal.SwVersion[1] = data[offs++];
      retVal.SwVersion[2] = data[offs++];
      retVal.SwVersion[3] = data[offs++];

      retVal.RingParam[0] = data[offs++];
      retVal.RingParam[1] = data[offs++];
      retVal.RingParam[2] = data[offs++];
      retVal.RingParam[3] = data[offs++];

      retVal.IpTmp[0] = data[offs++];
      retVal.IpTmp[1] = data[offs++];
      retVal.IpTmp[2] = data[offs++];
      retVal.IpTmp[3] = data[offs++];

      retVal.Padding[0] = data[offs++];
      retVal.Padding[1] = data[offs++];
      retVal.Padding[2] = data[offs++];

      return retVal;
    }

    /// <summary>
    /// Builds a Request command with only the signature, command and IpTmp set. Every other field
    /// stays zero, including the preamble MAC.
    /// </summary>
    public static OtnHeader CreateRequest( IPAddress localIpAddress )
    {
      OtnHeader retVal = Create( );

      retVal.Preamble.Sign = OtnHeaderPreamble.Signature;
      retVal.Preamble.Cmd = OtnHeaderPreamble.Request;

      // Replaces the zeroed IpTmp array. An IPv4 address yields exactly the four bytes that
      // ToByteArray writes.
      retVal.IpTmp = localIpAddress.GetAddressBytes( );

      return retVal;
    }

    public static OtnHeader CreateGet( IPAddress localIpAddress, MacAddress mac )
    {
      OtnHeader retVal = Create( );

      retVal.Preamble.Sign = OtnHeaderPreamble.Signature;
      retVal.Preamble.Cmd = OtnHeaderPreamble.Get;

      retVal.IpTmp = localIpAddress.GetAddressBytes( );
      // The MAC's raw bytes go into the preamble, and serialization needs at least six of them.
      retVal.Preamble.Mac = mac.RawBytes.ToArray( );

      return retVal;
    }

    /// <summary>
    /// Builds an IpSet command with the target MAC in the preamble and the new address and mask in
    /// NewIp and NewIpMask. Ip, IpMask, NewMac and IpTmp stay zero.
    /// </summary>
    public static OtnHeader CreateSetIp( MacAddress mac, IPAddress newIpAddress, 
                                         IPAddress newNetmask )
    {
      OtnHeader retVal = Create( );

      retVal.Preamble.Sign = OtnHeaderPreamble.Signature;
      retVal.Preamble.Cmd = OtnHeaderPreamble.IpSet;

      retVal.NewIp = newIpAddress.GetAddressBytes( );
      retVal.NewIpMask = newNetmask.GetAddressBytes( );
      retVal.Preamble.Mac = mac.RawBytes.ToArray( );

      return retVal;
    }

    public override string ToString()
    {
      // Addresses print as dotted decimal, MACs as colon-separated hex, RingParam as dot-separated
      // hex and SwVersion as ASCII text.
      StringBuilder sb = new StringBuilder( );

      sb.AppendFormat( "Signature: {0}", Preamble.Sign.ToString( "X8" ) );
      sb.AppendLine( );

      sb.AppendFormat( "Command: {0}", Preamble.Cmd );
      sb.AppendLine( );

      sb.AppendFormat( "MAC: {0}", 
                       string.Join( ":", Preamble.Mac.Select( b => b.ToString( "X2" ) ) ) );
      sb.AppendLine();

      sb.AppendFormat( "IP: {0}", string.Join( ".", Ip.Select( b => b.ToString( "D" ) ) ) );
      sb.AppendLine( );

      sb.AppendFormat( "IP mask: {0}", 
                       string.Join( ".", IpMask.Select( b => b.ToString( "D" ) ) ) );
      sb.AppendLine( );

      sb.AppendFormat( "New MAC: {0}", 
                       string.Join( ":", NewMac.Select( b => b.ToString( "X2" ) ) ) );
      sb.AppendLine( );

      sb.AppendFormat( "New IP: {0}", string.Join( ".", NewIp.Select( b => b.ToString( "D" ) ) ) );
      sb.AppendLine( );

      sb.AppendFormat( "New IP mask: {0}", 
                       string.Join( ".", NewIpMask.Select( b => b.ToString( "D" ) ) ) );
      sb.AppendLine( );

      // Zero bytes in SwVersion come out as NUL characters and are not trimmed.
      sb.AppendFormat( "SwVersion: {0}", Encoding.ASCII.GetString( SwVersion ) );
      sb.AppendLine();

      sb.AppendFormat( "RingParam: {0}", 
                       string.Join( ".", RingParam.Select( b => b.ToString( "X2" ) ) ) );
      sb.AppendLine( );

      // No line break follows this last field.
      sb.AppendFormat( "IpTmp: {0}", string.Join( ".", IpTmp.Select( b => b.ToString( "D" ) ) ) );

      return sb.ToString();
    }
  }
}
