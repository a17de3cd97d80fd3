/*
 * DiskFromBackup reports progress through this callback as a coarse StateT, a specific Status and
 * optional text such as the system name or an exception message.
 */
namespace DRAVEVIO.Robotics.RIM.DiskAccess
{
    public interface IStatusUpdate
    {
        void SetStatus(StateT state, Status status, string additional = "");
    }
    public enum StateT { IDLE, WAITING, PROCESSING };

    public enum Status
    {
        DISK_BUSY,
        CREATE_IMAGE,
        CANNOT_CREATE_IMAGE,
        READING_BACKUP,
        INCORRECT_BACKUP,
        DISK_WRITE_PROT,
        REMOVE_DISK,
        INSERT_DISK,
        FINDING_PRODUCTS,
        PRODUCT_NOT_FOUND,
        WRITING_DISK,
        WRITE_ERROR,
        READ_ERROR,
        DONE
    }
}
