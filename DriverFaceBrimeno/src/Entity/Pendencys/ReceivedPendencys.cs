/*
 * Gathers every kind of pending command from one batch, one list per kind, and each list starts as
 * an empty instance. A caller can therefore read Count or loop over any list without a null check,
 * as long as nothing assigns null to it. GetExistPendencys adds up the counts of all 32 lists to
 * decide whether the batch holds any command at all. The element type decides what each entry
 * keeps: most lists hold GenericPendency, while some hold richer types that also carry a manager
 * device id, a card or a person.
 */
using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class ReceivedPendencys
    {
        public List<DeviceStatus> DeviceStatus { get; set; } = new();
        public List<DevicePendency> Device { get; set; } = new();
        public List<IncludePhoto> IncludePhoto { get; set; } = new();
        public List<ExcludePhoto> ExcludePhoto { get; set; } = new();
        public List<DeviceDateTime> DeviceDateTime { get; set; } = new();
        public List<ExcludeCard> ExcludeCard { get; set; } = new();
        public List<IncludeCard> IncludeCard { get; set; } = new();
        public List<LoadCredentialFacialList> LoadCredentialFacialList { get; set; } = new();
        /// <summary>
        /// This list and most of the ones after it hold GenericPendency, so an entry carries
        /// nothing beyond its pendency id.
        /// </summary>
        public List<GenericPendency> ResetDevice { get; set; } = new();
        public List<BlockDevicePendency> BlockDevice { get; set; } = new();
        public List<UnblockDevice> UnblockDevice { get; set; } = new();
        public List<GenericPendency> SetDeviceEmergency { get; set; } = new();
        public List<GenericPendency> UnsetDeviceEmergency { get; set; } = new();
        public List<GenericPendency> ApolloIncludeCard { get; set; } = new();
        public List<GenericPendency> ApolloExcludeCard { get; set; } = new();
        public List<GenericPendency> IncludeBiometry { get; set; } = new();
        public List<GenericPendency> ExcludeBiometry { get; set; } = new();
        public List<GenericPendency> LoadHolidayList { get; set; } = new();
        public List<GenericPendency> RemoveHolidayList { get; set; } = new();
        public List<GenericPendency> ActivateDeviceOutput { get; set; } = new();
        public List<GenericPendency> DeactivateDeviceOutput { get; set; } = new();
        public List<DatamartUpdated> DatamartUpdated { get; set; } = new();
        public List<GenericPendency> PersonLocationUpdated { get; set; } = new();
        /// <summary>
        /// Unlike its neighbours, this property name starts with a lowercase letter.
        /// </summary>
        public List<CollectEvent> collectEvent { get; set; } = new();
        /// <summary>
        /// Holds GenericPendency rather than the InputStatus class, so its entries keep no manager
        /// device id.
        /// </summary>
        public List<GenericPendency> InputStatus { get; set; } = new();
        public List<GenericPendency> ManufacturerUpdated { get; set; } = new();
        /// <summary>
        /// Holds GenericPendency rather than the UpdatePersonREP class, so its entries keep no
        /// person data.
        /// </summary>
        public List<GenericPendency> UpdatePersonREP { get; set; } = new();
        /// <summary>
        /// Its elements also carry a manager device id, while the matching RemoveAllowCardList
        /// holds only pendency ids.
        /// </summary>
        public List<ListaLiberacaoCrachas> LoadAllowCardList { get; set; } = new();
        public List<GenericPendency> RemoveAllowCardList { get; set; } = new();
        public List<GenericPendency> LoadBiometryList { get; set; } = new();
        public List<GenericPendency> RemoveBiometryList { get; set; } = new();
        public List<GenericPendency> UpdateFirmware { get; set; } = new();

        /// <summary>
        /// Returns true when at least one of the 32 lists has an entry. For example, a single
        /// IncludeCard entry with every other list empty gives a sum of 1, so the result is true.
        /// If any list has been set to null, reading its Count throws a NullReferenceException.
        /// </summary>
        public bool GetExistPendencys()
        {
            // A list missing from the payload keeps its empty initial value. Adding a list property
            // without adding it to this sum makes its commands go unseen when it is the only one
            // with entries.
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
