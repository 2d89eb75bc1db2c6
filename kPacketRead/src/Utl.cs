/*
 * Removes files and directories on a best-effort basis, swallowing every exception and reporting
 * at most a success flag. DeleteDirectoryWithFiles walks a tree depth first: it removes each file
 * through DeleteFile, recurses into subdirectories and then deletes the emptied directory.
 */
using System;
using System.IO;

namespace kPacketRead
{
    class Utl
    {
        public static bool DeleteFile(string filePath)
        {
            try
            {
                if ((!string.IsNullOrWhiteSpace(filePath)) && File.Exists(filePath))
                {
                    // 파일 Attribute 변경 
                    try
                    {
                        // Clears attributes such as read-only first, so that Delete is not
                        // refused. A failure here is ignored and the delete is still attempted.
                        File.SetAttributes(filePath, FileAttributes.Normal);
                    }
                    catch (Exception)
                    {
                    }

                    // 파일 삭제 
                    try
                    {
                        File.Delete(filePath);
                        // True only when Delete returned without throwing. Blank paths, missing
                        // files and failed deletes all give false.
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
                
            }
            return false;
        }

        public static void DeleteDirectoryWithFiles(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    // 하위 폴더의 파일 삭제 
                    try
                    {
                        var filePaths = Directory.GetFiles(dirPath);
                        foreach (var filePath in filePaths)
                        {
                            // A failed delete is tried exactly once more, and the result of the
                            // second attempt is ignored.
                            if (!DeleteFile(filePath))
                            {
                                DeleteFile(filePath);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // 하위 폴더 삭제 
                    try
                    {
                        var dirs = Directory.GetDirectories(dirPath);
                        foreach (var dir in dirs)
                        {
                            DeleteDirectoryWithFiles(dir);
                        }
                    }
                    catch (Exception)
                    {   
                    }


                    // 현재 폴더 삭제
                    try
                    {
                        // The recursive delete removes anything left behind. A failure is retried
                        // once, and an exception from the retry ends up in the outer catch.
                        Directory.Delete(dirPath, true);
                    }
                    catch (Exception)
                    {
                        Directory.Delete(dirPath, true);
                    }
                }
            }
            catch (Exception)
            {                
            }
        }
    }
}
