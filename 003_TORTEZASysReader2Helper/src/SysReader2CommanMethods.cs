using System;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.SysReader2Helper
{
    public class SysReader2CommanMethods
    {
        public void setRecuurence(object p_objItem) { throw new NotImplementedException(); }
        public void setTimeZone(ref AppointmentItem p_objAppointment) { throw new NotImplementedException(); }
    }
}
