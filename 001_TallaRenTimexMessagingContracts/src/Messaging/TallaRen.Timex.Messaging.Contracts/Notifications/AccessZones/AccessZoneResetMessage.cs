using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.AccessZones
{
    /// <summary>
    /// Сообщение об обнулении зон доступа. 
    /// </summary>
    public sealed class AccessZoneResetMessage
    {
        /// <summary>
        /// Fixed topic string for this message; any code sending or receiving it has to use the
        /// same value.
        /// </summary>
        public const string Topic = "AccessZoneReset";
        
        /// <summary>
        /// The parameterless constructor keeps ResetInfo as an empty list, so a deserialized
        /// message starts with a usable list.
        /// </summary>
        public AccessZoneResetMessage()
        {}

        public AccessZoneResetMessage(string operatorName, List<AccessZoneResetInfoDto> info)
        {
            OperatorName = operatorName;

            // A null list becomes an empty one, so readers can enumerate ResetInfo without a null
            // check.
            ResetInfo = info ?? new List<AccessZoneResetInfoDto>();
        }

        public string OperatorName { get; set; }
        
        /// <summary>
        /// Список данных о сотрудниках и зонах доступа для обнуления. 
        /// </summary>
        public List<AccessZoneResetInfoDto> ResetInfo { get; set; } = new List<AccessZoneResetInfoDto>();        
    }
    
    /// <summary>
    /// Данные о сотруднике и ID зоны доступа, которые нужно обнулить 
    /// </summary>
    public sealed class AccessZoneResetInfoDto
    { 
        public AccessZoneResetInfoDto()
        {}

        public AccessZoneResetInfoDto(int zone, int empOid, List<int> empPins)
        {
            AccessZoneOid = zone;
            EmployerOid = empOid;
            // A null pin list also becomes empty.
            EmployerPins = empPins ?? new List<int>();
        }
        
        public int AccessZoneOid { get; set; }
        
        public int EmployerOid { get; set; } 
        
        public List<int> EmployerPins { get; set; } = new List<int>();
    }
}
