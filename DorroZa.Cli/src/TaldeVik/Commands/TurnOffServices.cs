/*
 * Turns off the given services in /config, then saves the running configuration to startup. HTTP
 * and HTTPS are not removed; instead they are set to listen on lo. Every other service is disabled
 * by sending "no" followed by its lower-cased enum name. The finally block backs the session out
 * to "/" on success and on failure alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class TurnOffServices : Command
    {
        public IList<Service> Services { get; }

        public TurnOffServices(IEnumerable<Service> services)
        {
            if (services == null)
                throw new ArgumentNullException("services");

            // The sequence is copied into a list once, so later changes to the caller's source do
            // not affect the command.
            Services = services.ToList();
        }

        public override void Execute()
        {
            ContextMustBe("/");
            GoToContext("/config");

            try
            {
                foreach (var service in Services)
                {
                    // For services other than Http and Https, the command text is the lower-cased
                    // enum member name, so those member names must match device keywords.
                    if (service == Service.Http)
                        Exec("web listen lo");
                    else if (service == Service.Https)
                        Exec("web ssl-listen lo");
                    else
                        Exec("no " + service.ToString().ToLower());
                }

                EndContext();
                ContextMustBe("/");

                Exec(new CopyRunningToStart());
            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);
            }
        }
    }
}
