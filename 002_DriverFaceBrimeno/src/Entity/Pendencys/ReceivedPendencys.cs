using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    /// <summary>
    /// All pending commands received in one poll, grouped by command type.
    /// </summary>
    public class ReceivedPendencys
    {
        public List<DeviceStatus> DeviceStatus { get; set; }
        public List<DevicePendency> Device { get; set; }
        public List<IncludePhoto> IncludePhoto { get; set; }
        public List<ExcludePhoto> ExcludePhoto { get; set; }
        public List<DeviceDateTime> DeviceDateTime { get; set; }
        public List<ExcludeCard> ExcludeCard { get; set; }
        public List<IncludeCard> IncludeCard { get; set; }
        public List<LoadCredentialFacialList> LoadCredentialFacialList { get; set; }
        public List<GenericPendency> ResetDevice { get; set; }
        public List<BlockDevicePendency> BlockDevice { get; set; }
        public List<UnblockDevice> UnblockDevice { get; set; }
        public List<GenericPendency> SetDeviceEmergency { get; set; }
        public List<GenericPendency> UnsetDeviceEmergency { get; set; }
        public List<GenericPendency> ApolloIncludeCard { get; set; }
        public List<GenericPendency> ApolloExcludeCard { get; set; }
        public List<GenericPendency> IncludeBiometry { get; set; }
        public List<GenericPendency> ExcludeBiometry { get; set; }
        public List<GenericPendency> LoadHolidayList { get; set; }
        public List<GenericPendency> RemoveHolidayList { get; set; }
        public List<GenericPendency> ActivateDeviceOutput { get; set; }
        public List<GenericPendency> DeactivateDeviceOutput { get; set; }
        public List<DatamartUpdated> DatamartUpdated { get; set; }
        public List<GenericPendency> PersonLocationUpdated { get; set; }
        /// <summary>
        /// Unlike the other lists, this property name is lowercase, so its JSON key must match that
        /// casing unless the serializer ignores case.
        /// </summary>
        public List<CollectEvent> collectEvent { get; set; }
        public List<GenericPendency> InputStatus { get; set; }
        public List<GenericPendency> ManufacturerUpdated { get; set; }
        public List<GenericPendency> UpdatePersonREP { get; set; }
        public List<ListaLiberacaoCrachas> LoadAllowCardList { get; set; }
        public List<GenericPendency> RemoveAllowCardList { get; set; }
        public List<GenericPendency> LoadBiometryList { get; set; }
        public List<GenericPendency> RemoveBiometryList { get; set; }
        public List<GenericPendency> UpdateFirmware { get; set; }

        /// <summary>
        /// Returns true when at least one list holds a command.
        /// </summary>
        public bool GetExistPendencys()
        {
            // Every list must be non-null, as a list missing from the payload stays null and makes
            // this throw a NullReferenceException. Adding a list property without adding it to
            // this sum makes its commands go unseen when it is the only one with entries.
            return (this.DeviceStatus.Count +
               this.Device.Count +
               this.IncludePhoto.Count +        // --> Incluir Foto
               this.ExcludePhoto.Count +
               this.DeviceDateTime.Count +
               this.ExcludeCard.Count +
               this.IncludeCard.Count +
               this.LoadCredentialFacialList.Count +
               this.ResetDevice.Count +
               this.BlockDevice.Count +
               this.UnblockDevice.Count +
               this.SetDeviceEmergency.Count +
               this.UnsetDeviceEmergency.Count +
               this.ApolloIncludeCard.Count +
               this.ApolloExcludeCard.Count +
               this.IncludeBiometry.Count +
               this.ExcludeBiometry.Count+
               this.LoadHolidayList.Count +
               this.RemoveHolidayList.Count +
               this.ActivateDeviceOutput.Count +
               this.DeactivateDeviceOutput.Count +
               this.DatamartUpdated.Count +
               this.PersonLocationUpdated.Count +
               this.collectEvent.Count +
               this.InputStatus.Count +
               this.ManufacturerUpdated.Count +
               this.UpdatePersonREP.Count+
               this.LoadAllowCardList.Count +
               this.RemoveAllowCardList.Count +
               this.LoadBiometryList.Count +
               this.RemoveBiometryList.Count +
               this.UpdateFirmware.Count) > 0;

        }

    }
}
