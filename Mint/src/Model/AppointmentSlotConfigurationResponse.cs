/*
 * Wraps a list of AppointmentSlotConfiguration entries in the shared response fields.
 */
using System.Collections.Generic;

namespace Mint.Model
{
    public class AppointmentSlotConfigurationResponse:ResponseBaseClass
    {
        public List<AppointmentSlotConfiguration> data { get; set; }
    }
}
