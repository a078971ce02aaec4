/*
 * Holds a face registration result for one camera, and maps its numeric errno to a fixed message
 * key.
 */
namespace SetupUI
{
    public class FaceRegResult
    {
        public int cam_id;
        public int errno;
        public int pic_num;
        /// <summary>
        /// errno2msg does not write this field; it returns its text separately.
        /// </summary>
        public string msg;

        #region Function
        #region errno2msg
        /// <summary>
        /// transfer errno to eror message
        /// </summary>
        /// <returns></returns>
        public string errno2msg()
        {
            // Only errno values -2 through -7 have their own keys. Any other value, including 0,
            // -1 and positive numbers, returns "other fail". For example, -4 gives
            // "fail_pic_oversize".
            switch (errno)
            {
                case -2:
                    return "fail_pic_unqualified";
                case -3:
                    return "fail_pic_overamount";
                case -4:
                    return "fail_pic_oversize";
                case -5:
                    return "fail_db_oversize";
                case -6:
                    return "fail_user_overamount";
                case -7:
                    return "fail_uuid_existed_with_other_username";
                default:
                    return "other fail";
            }
        }
        #endregion
        #endregion

    }




}
