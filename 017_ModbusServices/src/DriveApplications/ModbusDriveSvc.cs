using System;

using ModbusProtocol.ModbusServices;

namespace ModbusServices.DriveApplications
{
    public partial class ModbusDriveSvc
    {
        public void ExecuteLocalService(ref ModbusMessage modbusMessage)
        {
            throw new NotSupportedException();
        }
    }
}
