/*
 * Converts between the model's project template and the file DTOs, and passes them to IIoService
 * for saving and loading. The model keeps devices as graph vertices and connections as edges that
 * reference device objects, whereas the file refers to devices by integer id. So ToDto numbers the
 * vertices and replaces each reference with its number, and ToModel rebuilds the device objects
 * first and then resolves connection ids against them. Port names are stored as strings and parsed
 * back using the owning device's OS version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates.Dto;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.DataAccess.ProjectTemplates
{
	public class Service : IService
	{
		public Service(IIoService ioService)
		{
			if (ioService == null) throw new ArgumentNullException("ioService");
			m_ioService = ioService;
		}


		public void Save(string path, IProjectTemplate template, string password)
		{
			m_ioService.Save(path, ToDto(template), password);
		}

		public IProjectTemplate Load(string path, string password)
		{
			return ToModel(m_ioService.Load(path, password));
		}

		private Dto.ProjectTemplate ToDto(IProjectTemplate template)
		{
			// mapping between devices in the model and devices in the project template file

			var id = 1;
			// ToDictionary throws on a device that appears twice, and every connection endpoint
			// and the DorroZa device must be a vertex or the lookups below throw.
			var deviceMap = template.Graph.Vertices.ToDictionary(device => device, device => id++);

			// Example: for vertices A, B, C the map gives A=1, B=2, C=3. An edge from A to C is
			// then written with SourceDeviceId 1 and TargetDeviceId 3, and the Devices array
			// carries the same ids.
			var projectTemplate = new Dto.ProjectTemplate
			{
				Connections = template.Graph.Edges.Select(c => ToDto(c, deviceMap)).ToArray(),
				DorroZaConnection = ToDto(template.DorroZaConnection, deviceMap),
				Devices = template.Graph.Vertices.Select(d => ToDto(d, deviceMap)).ToArray(),
				DorroZaPosition = ToDto(template.DorroZaPosition),
				Screenshot = template.Screenshot,
				ReservedAddresses = template.ReservedAddresses.Select(a => a.ToString()).ToArray()
			};
			return projectTemplate;
		}


		private IProjectTemplate ToModel(Dto.ProjectTemplate projectTemplate)
		{
			// Map between ids used in connections (aka application-wide unique ids) and the corresponding
			// device model object. The devices shouldn't be aware of the ids at all though, hence this sligthly awkward
			// solution.
			var devices = projectTemplate.Devices.ToDictionary(d => d.Id, ToModel);

			// Each port string is parsed as an Ethernet port for the OS version of the device it
			// belongs to. An id not among the loaded devices throws KeyNotFoundException, and
			// duplicate device ids already throw in the ToDictionary call above.
			var connections = projectTemplate.Connections.Select(c => new Models.ProjectTemplates.Connection(devices[c.SourceDeviceId], devices[c.TargetDeviceId], (TypedSinglePortName)PortNameParser.ParseSingleTaldeVikPort(c.SourcePort, PortType.Ethernet, devices[c.SourceDeviceId].OsVersion), (TypedSinglePortName)PortNameParser.ParseSingleTaldeVikPort(c.TargetPort, PortType.Ethernet, devices[c.TargetDeviceId].OsVersion))).ToArray();

			// Files without ReservedAddresses load with an empty list. Each stored string must
			// parse as an IP address, or IPAddress.Parse throws.
			return new Models.ProjectTemplates.ProjectTemplate(devices.Values,
																	connections,
																	ToModel(projectTemplate.DorroZaConnection, devices),
																	ToModel(projectTemplate.DorroZaPosition),
																	projectTemplate.Screenshot,
																	projectTemplate.ReservedAddresses == null
																		? new System.Net.IPAddress[0]
																		: projectTemplate.ReservedAddresses.Select(System.Net.IPAddress.Parse));
		}


		private IDevice ToModel(Dto.Device device)
		{
			// The file id is not passed on. The model device gets only its data, and its link to
			// connections comes from the dictionary built in ToModel(ProjectTemplate).
			return new Models.ProjectTemplates.Device(device.IPAddress, device.OsVersion, device.ConfigurationFile, ToModel(device.Description), ToModel(device.Position));
		}

		private IPoint ToModel(Dto.Point point)
		{
			return new Models.ProjectTemplates.Point(point.X, point.Y);
		}

		private IDeviceDescription ToModel(Dto.DeviceDescription deviceDescription)
		{
			return new Models.ProjectTemplates.DeviceDescription
				(
					deviceDescription.Model,
					deviceDescription.Family,
					deviceDescription.Location,
					deviceDescription.Hostname
				);
		}

		private IDorroZaConnection ToModel(Dto.DorroZaConnection dorroZaConnection, IDictionary<int, IDevice> devices)
		{
			// The DorroZa connection's device must be one of the loaded devices, and its port is
			// parsed the same way as connection ports.
			return new Models.ProjectTemplates.DorroZaConnection(devices[dorroZaConnection.DeviceId], (TypedSinglePortName)PortNameParser.ParseSingleTaldeVikPort(dorroZaConnection.Port, PortType.Ethernet, devices[dorroZaConnection.DeviceId].OsVersion));
		}

		private Dto.Connection ToDto(IConnection connection, IDictionary<IDevice, int> deviceMap)
		{
			// Both endpoints must be vertices in the map built by ToDto(IProjectTemplate), so that
			// their ids match the written Devices.
			return new Dto.Connection
			{
				SourceDeviceId = deviceMap[connection.Source],
				SourcePort = connection.SourcePort.ToString(),
				TargetDeviceId = deviceMap[connection.Target],
				TargetPort = connection.TargetPort.ToString()
			};
		}

		private Dto.Device ToDto(IDevice device, IDictionary<IDevice, int> deviceMap)
		{
			// Takes the id from the same shared map the connections use, so references in the file
			// resolve to this device on load.
			return new Dto.Device
			{
				Id = deviceMap[device],
				IPAddress = device.IPAddress,
				OsVersion = device.OsVersion,
				ConfigurationFile = device.ConfigurationFileContents,
				Description = ToDto(device.Description),
				Position = ToDto(device.Position)
			};
		}

		private Dto.Point ToDto(IPoint point)
		{
			return new Dto.Point {X = point.X, Y = point.Y};
		}

		private Dto.DeviceDescription ToDto(IDeviceDescription deviceDescription)
		{
			return new Dto.DeviceDescription
			{
				Hostname = deviceDescription.Hostname,
				Location = deviceDescription.Location,
				Family = deviceDescription.Family,
				Model = deviceDescription.Model
			};
		}

		private Dto.DorroZaConnection ToDto(IDorroZaConnection dorroZaConnection, IDictionary<IDevice, int> deviceMap)
		{
			// The port is written with ToString and read back by PortNameParser in ToModel, so its
			// text form has to be parseable there.
			return new Dto.DorroZaConnection
			{
				DeviceId = deviceMap[dorroZaConnection.Device],
				Port = dorroZaConnection.Port.ToString()
			};
		}

		private readonly IIoService m_ioService;
	}
}
