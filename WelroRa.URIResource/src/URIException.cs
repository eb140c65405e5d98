/*
 * Flattens an exception's InnerException chain into one message: DetailMessage joins every message
 * from outer to inner, and InnerlMessage keeps only the innermost.
 */
using System;

namespace WelroRa.URIResource
{
    public class URIException
    {
        public static string DetailMessage(Exception ex)
        {
            string msg = ex.Message;
            for (Exception ExInner = ex.InnerException; ExInner != null; ExInner = ExInner.InnerException)
            {
                // e.g. "A" wrapping "B" gives "A => B".
                msg += string.Format(" => {0}", ExInner.Message);
            }
            return msg;
        }
        public static string InnerlMessage(Exception ex)
        {
            string msg = ex.Message;
            for (Exception ExInner = ex.InnerException; ExInner != null; ExInner = ExInner.InnerException)
            {
                msg = ExInner.Message;
            }
            return msg;
        }
    }
}
