/*
 * Integer bit masks named after the SFTP protocol's attribute constants, in two groups: bits that
 * mark which attributes are present, and file flag bits. The same values appear in both groups, so
 * 0x01 is both SIZE and FLAGS_READONLY; test each mask only against the field it belongs to.
 */
namespace WelvoNor.Connectors;

public static class SftpSchema
{

    /// <summary>
    /// These presence bits are listed out of numeric order: SIZE 0x01, ACCESSTIME 0x08, CREATETIME
    /// 0x10, MODIFYTIME 0x20. They combine with OR, so SIZE | MODIFYTIME gives 0x21.
    /// </summary>
    public const int SSH_FILEXFER_ATTR_CREATETIME = 0x00000010;
    public const int SSH_FILEXFER_ATTR_MODIFYTIME = 0x00000020;
    public const int SSH_FILEXFER_ATTR_ACCESSTIME = 0x00000008;
    public const int SSH_FILEXFER_ATTR_SIZE = 0x00000001;

    public const int SSH_FILEXFER_ATTR_FLAGS_READONLY = 0x00000001;
    public const int SSH_FILEXFER_ATTR_FLAGS_SYSTEM = 0x00000002;
    public const int SSH_FILEXFER_ATTR_FLAGS_HIDDEN = 0x00000004;
    public const int SSH_FILEXFER_ATTR_FLAGS_CASE_INSENSITIVE = 0x00000008;
    public const int SSH_FILEXFER_ATTR_FLAGS_ARCHIVE = 0x00000010;
    public const int SSH_FILEXFER_ATTR_FLAGS_ENCRYPTED = 0x00000020;
    public const int SSH_FILEXFER_ATTR_FLAGS_COMPRESSED = 0x00000040;
    public const int SSH_FILEXFER_ATTR_FLAGS_SPARSE = 0x00000080;
    public const int SSH_FILEXFER_ATTR_FLAGS_APPEND_ONLY = 0x00000100;
    public const int SSH_FILEXFER_ATTR_FLAGS_IMMUTABLE = 0x00000200;
    public const int SSH_FILEXFER_ATTR_FLAGS_SYNC = 0x00000400;
    public const int SSH_FILEXFER_ATTR_FLAGS_TRANSLATION_ERR = 0x00000800;
}
