/*
 * Builds a CLI interpreter either from an explicit Flavor or from a device model classified
 * through the vendor's device catalogue. All four constructor dependencies are required. TaldeVik
 * interpreters get the TaldeVik session factory and Fenbeza interpreters get the Fenbeza one, and
 * both share the configuration. A model that fits neither flavor, or a flavor the switch does not
 * handle, raises ArgumentException.
 */
using System;
using VendorBranding;
using DorroZa.Cli.Fenbeza;
using DorroZa.Cli.TaldeVik;

namespace DorroZa.Cli
{
  public class InterpreterFactory : IInterpreterFactory
  {
    private readonly TaldeVik.Client.ISessionFactory m_taldeVikSessionFactory;
    private readonly Fenbeza.Client.ISessionFactory m_fenbezaOsSessionFactory;
    private readonly IConfiguration m_configuration;
    private readonly IVendor m_vendor;

    public InterpreterFactory( TaldeVik.Client.ISessionFactory taldeVikSessionFactory, IConfiguration configuration, IVendor vendor, Fenbeza.Client.ISessionFactory fenbezaOsSessionFactory )
    {
      if ( taldeVikSessionFactory == null )
      {
        throw new ArgumentNullException( "taldeVikSessionFactory" );
      }

      if ( configuration == null )
      {
        throw new ArgumentNullException( "configuration" );
      }

      if ( vendor == null )
      {
        throw new ArgumentNullException( "vendor" );
      }

      if ( fenbezaOsSessionFactory == null )
      {
        throw new ArgumentNullException( "fenbezaOsSessionFactory" );
      }

      m_taldeVikSessionFactory = taldeVikSessionFactory;
      m_configuration = configuration;
      m_vendor = vendor;
      m_fenbezaOsSessionFactory = fenbezaOsSessionFactory;
    }

    public IInterpreter Create( string deviceModel )
    {
      // The model is classified again on each call; nothing about it is stored.
      return Create( FigureOutFlavor( deviceModel ) );
    }

    /// <summary>
    /// Each call builds a new interpreter; none is cached or reused.
    /// </summary>
    public IInterpreter Create( Flavor flavor )
    {
      switch ( flavor )
      {
        case Flavor.TaldeVik:
          return new TaldeVik.Interpreter( m_taldeVikSessionFactory, m_configuration );
        case Flavor.Fenbeza:
          return new Fenbeza.Interpreter( m_fenbezaOsSessionFactory, m_configuration );
        default:
          // Reached by any enum value other than the two handled, such as an integer cast to
          // Flavor.
          throw new ArgumentException( string.Format( "Unknown flavor: {0}", flavor ), "flavor" );
      }
    }

    /// <summary>
    /// Vendor devices are checked first, so a model that is both a vendor device and a Fenbeza OEM
    /// model resolves to TaldeVik.
    /// </summary>
    private Flavor FigureOutFlavor( string deviceModel )
    {
      if ( m_vendor.Devices.IsVendorDevice( deviceModel ) )
      {
        return Flavor.TaldeVik;
      }

      // Both checks must hold; an OEM model that is not Fenbeza gets no interpreter.
      if ( m_vendor.Devices.IsOem( deviceModel ) && m_vendor.Devices.IsFenbeza( deviceModel ) )
      {
        return Flavor.Fenbeza;
      }

      // The unsupported model name is put into the message to identify the device.
      throw new ArgumentException( string.Format( "There is no CLI implementation for {0}", deviceModel ), "deviceModel" );
    }
  }
}
