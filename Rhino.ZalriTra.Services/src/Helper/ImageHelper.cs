/*
 * Turns a remote head image into a circular PNG with a white ring and returns it as a base64 data
 * URI, keeping one cached text file per user id in a temp subfolder. GetCircHeadImg is the entry
 * point: it returns the cached string when one exists, otherwise it downloads the image, passes it
 * to CutEllipse, writes the result to the cache and returns it. CutEllipse paints the image into
 * an ellipse on a new bitmap, then hands that bitmap to AddBorder to draw the ring and to
 * ImageToBase64 for PNG encoding. A blank address or any exception yields one of two fixed
 * embedded data URIs instead, and neither is cached.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Rhino.ZalriTra.Services.Helper
{
    /// <summary>
    /// All members are static and the only shared state is the cache folder path, so every caller
    /// reads and writes the same cache files.
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// Folder under the system temp path that holds the per-id cache files; it is assigned once
        /// by the static constructor and read by GetCircHeadImg.
        /// </summary>
        private static readonly string tempPath;
        /// <summary>
        /// Runs once before the first use of the class, so the folder already exists when
        /// GetCircHeadImg first writes a cache file into it.
        /// </summary>
        static ImageHelper()
        {
            // Path.GetTempPath returns a path ending in a directory separator, so the folder name
            // is appended directly without adding one.
            tempPath = Path.GetTempPath() + "ZalriTra";
            // CreateDirectory is only reached when the folder is missing, so later runs reuse the
            // folder and any cache files already in it.
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
        }

        /// <summary>
        /// 获取带圆角的头像
        /// </summary>
        /// <param name="path">头像地址</param>
        /// <param name="id">用户的id</param>
        /// <returns></returns>
        public static string GetCircHeadImg(string path, int id)
        {
            try
            {
                // The cache file name depends only on the id, not on path, so once a file exists
                // for an id, later calls return its content even if a different image address is
                // passed. For id 42 the file is headimg-42 inside the temp folder, joined with a
                // backslash.
                string cachePath = tempPath + "\\headimg-" + id;
                if (File.Exists(cachePath))
                {
                    // The cache stores the complete data URI text, prefix included, so it is
                    // returned exactly as read without decoding or redrawing.
                    return File.ReadAllText(cachePath);
                }

                // Null, empty or whitespace-only addresses skip the download and get a fixed
                // embedded PNG data URI; that result is not written to the cache, so this check
                // repeats on every such call for the same id.
                if (string.IsNullOrWhiteSpace(path))
                {
                    return "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyZpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuNi1jMDY3IDc5LjE1Nzc0NywgMjAxNS8wMy8zMC0yMzo0MDo0MiAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENDIDIwMTUgKFdpbmRvd3MpIiB4bXBNTTpJbnN0YW5jZUlEPSJ4bXAuaWlkOjhDNzFEMjAzODczMjExRThBRUM4RjBFQ0MyMTk0NDc3IiB4bXBNTTpEb2N1bWVudElEPSJ4bXAuZGlkOjhDNzFEMjA0ODczMjExRThBRUM4RjBFQ0MyMTk0NDc3Ij4gPHhtcE1NOkRlcml2ZWRGcm9tIHN0UmVmOmluc3RhbmNlSUQ9InhtcC5paWQ6OEM3MUQyMDE4NzMyMTFFOEFFQzhGMEVDQzIxOTQ0NzciIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6OEM3MUQyMDI4NzMyMTFFOEFFQzhGMEVDQzIxOTQ0NzciLz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz6aZPKZAAANC0lEQVR42uxde3CU1RU/yW6yCXkRSEKekIRnCASogAoWQwuCFcdXR1pA+4cUO8A4SmdqRwdaascOM8XHH1hHHlVAFBVbHUUYRh6KIAqFBBIQSEIS8uSRB3lskk3Se769GzbLbr7zfXvv7rdJfjMHwvLl7r33d+8555577v2CRmZMAYMjnkkOk2wmmUzSmSQyiWMyjEkIk0j+bBOTDiY3mVxnUs3kCpNiJgVM8plcM3JjzQas0xgmC5jM5jJSw+86iIllMtrDM2VMvuOyn8llIzU+yCAzZAKTZUwWc0J8CSRkN5OdTC4MZEJQ3SzhRNxtkAF6ghOzi6u9AUHIeCZrmDzNJMygqtzKZDuT15j85MsvDvbhd43jo6+QyQoDkwG8bit4Xd/nde83hKA3tIl7OUt9PAhE9M8SXvdNvC0BS0gQk2eYXGKy0qAenRZvdCVvy3LetoAiBNcKB5lsYTIU+g+wLZt529IDhRD0mvKY5EL/RS5v4zIjE2Lho2cHk2jo/4jmbd3M224oQjCU8S3XrwMNy3nbk4xCyCS+oJoBAxfY9u95X/iVkHuYfAPa4k39FSN5X9zjL0LmMDkA9kDeIOyI5X0yx9eEYOzpS7gdXR3EbWCffAE643N6CJkM9rD1IBmeEcX7aLJsQpKZ7GUSM9jnqojhfZUqi5BQJp9q/YIBDuyrT3jfCSdkExhn3yKQgH32lmhClg3QRZ8oPAPEMAtlgyod7HGb6MF+9QqNTLCzr3gzQzDMvG2QDCHAPvw3qITuzYSpNjcQWjsstR1eOnS+z2eabphh95/T4Pxhv42vXK76N+uZIcOZbAiYuMXUFvUV23AbLN5Q7u+qbuB9q5mQ9WDPDAkIjJraTHouItYGppBu3d8TxHps1tLr8IftRTDjCV2JKRhe+ZtWlYWb+s8GkoIeOaWF9FxtURh0dujbgY1Lb4PF/yiHjOl28sfc2wQ3yixQ/GOE1qIwgeJNJhepXhZmWiwRodcfeblSSIdXXQyDfa8nKj8njrXCg2uqnUZtN2TlNiqjVw31laFQURiucVp0w/C0dkgY3QbBpt6z61qJBTYuGg+2ds0kf+Cuj93NEMyb+o2ITgyL6oTseQ1CCKmrDOn5efTdTbrLHZrcrogoxGe0wbxVNT2DRQMWc9V1Qc2G/BEMmKpTemaIZvXkK/zi2VpIHGfV+mvYx2vUjHocSNi4F4Hys8YlBNXYY+sq9PzqMnDJ9XIlBNM7w41GRmuDCa5fsfSoQTSuRgOqUR3Avv5dXzbk9yIrid5MXUXvQGd0QgfJ7UQjeeua3W6UnLrtxYwYY1UMs7NBH5rUQaqP9ZYJWhtNpGej4jrAbKG7x2e+1J1+hgvFje68rLuYnJQ5isyh3fBq/tk7PBV3OP7hcNizVj3SP+H+W7B8SzHp+99dmQ7nDqhv5aC39vfTZ8EypItU7tf/SoD9byZCV6fuhMbpTE65qqwnZU/rEcxdpZCBqCigaU7qghBR5uQY9Ok5MZVIJePYruHw1WtJ3pDRq++dCXlcNiGpk+jGmLpWoBp4VHON10KE1/N/nwvJ8XjclRA8/jVGPiGtpOdwtFX9pE5IUBCdkFLi7NBSz242iSoLhfhAYzgHPYQs9IUnkpJFa2jNZQvY2tRVAHpb4dGdNHWVRyckbTIxDFMcBu2twpZsC50Juc8XvnryBBohotWVlhmC9UzNptXz6jmhK4T7nAmZLd+gt5HdyIoCWueNmkYz6KgCrxLLTMhsg5BwmkF3XqyKJATPgacZRV1pmiE5LUSCw0kqUIv9UGZIgdAZgj5+PBKS4wv7ocVzqTyvfvwwJKwLkrNo8aOy/CHC6ynQoDtjKhKS7RNCiHr5eqkFrE3qq+mUia3kNU2ZBA9LsEF3IAtLzJRNBq58k4gqizI77PZDg0HPoxt0qmoVbNAdyERCMmQTomXle/UcrfOo9qOl3twTmKQ4Hn4y6L0ISTaW/aCGTGhlluXRR3KahnoKNugOJCEh0s9eJ2eJ9Vyi4m3kXb/S0xEaBg49kiDBoIPDyxoqf4bQGtpYG6LkTqkvCOkBxdI88R4WRhIkGHREDJZqMgoh1PUHVV0puj6fbtCpkQSqndMBMxISJZMMzNYIi6TFm6h6mWrQa4st5A0p3BOnRhIkeViIyGD5s0ODQSfMEBzJacQYVtkZuv1Iy9Fg0OXNECV0cktqyCRbrEHH3CiqCy0j5K4Y9AvSLjJqQkI6pRIykdZQTGRw3X/31n5oIiSbvjXQYZWmWGxYcn0gGXSq/ehgXlD1RdpINpkNYdARDUjIdVml41oBk5tFGnRqyL2cGV7qPnfieCs5AVuiQUdcQ0IqZZWekkXP5ivLUzfAaDswDUhUeT2zbrIxDDpDFRJSIk1dERvaaQuCy8cjSeUFEdW3pggvsZ6SDTqiBJtXLI0QoqE8fygaWhrU1wtaDPqV0+I9LMkGHVGEpRf628M69E4CTbUQ1x8NNSFKGIa0NA7thqTxNDUoWV0pYxMJyZNRMup6TBtVw6nPYsnuKTUprlTD7EiaQN/oKs+XTkg+EoJ3oV8VXfJdj9apPnOTrTs+eyWF5rEldShRXtEGPVXDwrX8rFQPCzmocSjEoyJLjhnRAbOW3ujzmeY6M2xbkUGyHVpmh9YFITVkgtvKFYVSCVE4MDv9Q8ipKUtEFyx7o7TPgGLTTTMcfS8OMqc3w7jZt5QjBiGWbjBbutjPXdB80wRfbEjWZT+UlB8NawVqUlzRiQhv83fV8J0zIfu8Le3lw+eVLELMBlFbZEUOs8HCF6o9N/6HSN0eVhVzS6mekH1dQztrUvC19AuQvsI/HDUv4qIbsSntykj35sixA/VVvT0kJfmAqOu1bEhlzGgmGXQ853LugNTLBnr633kofQoGgWuQEfOvcOaRDK8GQqgHRwtxnVQv9WLuPT2Dz+nD3UYgAxPQ8vf1Vg8jNexVULNBkOCpD9Liqke3S087+NgdIXiCx68vNLlRHgo7Xxh1R+YJ1aCj51ZTRAttTHu4HsJj1HceMGu+6ITU2wzxdRg9J9dc5yHe1f5PXSua/THQ3myCtpZgJY8W/25vMUEH+7m9OZj92+T0eTD7PJh/js/b//bo8hIjvOgJdXfRZseC56pJZe7dmCR7HPa6iMaVkPeYvAI6TuJuX50upbZD2CjGw/kkXX+Q5gnNX10DMYnqUYS8vUNJQU8v0Mr7HNypLATujewEAyFjBu24MXpCBQfVPaEpzG7MXVGr+hyulf6zPkV283aCy36UOz2Br/npMgoh2b9sJK4TopVtYE/AXUG8cQEXrUFB6ovLnc+PUkiRCOzj110/dPeNF7jH9Vt/k4G6fvJ8mmt67P04j2GcBc9XQ9b9jeRY2CdrU2WrKodXe8eNa54s6V+Z2PxNyLRFdE/o8vfuOxBD6zN/fZNEBjoEH72UBj98LP2aMKzMenf/4YkQvMfpHX+SgfsU85jxpWDfG55v4omMo93ygPsnbz812hdkODwrt29/60tJruNqyy+X7ecur4VhKeoJ1YXMkF886jn5MirOpjorTnyEh/8TlXWMD4Cr0bUeB2Jf6zQmL/pjpoyd1QQPPKc+OzBNdM+6vq/f8JT1guue05/HwrfvxpEXk4LwJ963mglxLBTx1rNcn9mNh+vgyVevkoJ+eMMobteqeUzY4bgoxaBlzaUwKD4ZqRhtHbfAeYvDvE89whAXKUfHd8DPHqmHnIX15DAJ7pcc3hIPAQQhFykDL2CVzJpmzmyGRS9WksnAcEaAkYFYrUYGlRDHinKrrJrifboUoN7H4OPBtxMCjQzsux0k71JDoThL8AUlM2WoLDVcOhYFe/6SQj7AaSCc1KJhtBCCEb4nmBwHwe8QiYj1vPhD43tkW7w/rwf3BphJ8hjvO+GEOL7gV2B/b5+wTeYonr+leELVoUq6ZsnJCCg4EKOkCgUoGnhfaUqx0vs+dXw1HL6NbPA9VO6BIer5YH+3oSboTVTFL3qIf/Eg7iTjIT1keEMI4hs+CuoHOegVFpnP+wZ8TYhjpuBLFMsGuVD6YI7emSGKEMRZblN+HMBkYNvv5X0B/iYEUcVHx9YBSMZW3nYhJ9FEnj7BQxZ4S/NTYI/b9HdgG5/mbbaKKlTGcSAMs0xjcqQfk3GEt3GH6IJlnc/CY3L4MrEV/cwLq+dtmguSjgLKPDCHGxq4VTkW7G+6tAUwETbehrG8Td2yvsgXL27BvCMMrk1isgsMlGJEANb1A173VSDxTL8vCXEAN/WXMpkI9m1hq4GJsPI64gWhS8BDQoIM6I1liUC8k5cywSBEYE4abrFuB/vZS5/Dn4Q4A9+fgS/JehR88FIAF1xm8l+wJ66d9HdHGIUQZyAhC8B+/fnPQfz72/FlURhrwjN9+zkhhoERCXEF7tfmcMOawWUE2C/vxJwx3DBxnIPGcwuYzFXHDTDmEpVwOcckn0mtkRv7fwEGALbGEL0wAOokAAAAAElFTkSuQmCC";
                }
                string html = "";
                // WebRequest.Create picks the request type from the URI scheme and throws on a
                // malformed address; that exception, like a failed request or an unreadable image
                // further on, ends up in the catch below.
                HttpWebRequest request = WebRequest.Create(path) as HttpWebRequest;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // Image.FromStream decodes any format GDI+ recognizes; the image has to
                        // stay open until CutEllipse has finished painting from it, which is why
                        // the call happens inside this using block.
                        using (Image image = Image.FromStream(stream))
                        {
                            // The whole source rectangle and an output size equal to the source
                            // size are passed, so the ellipse is drawn at the original resolution
                            // with a texture scale of 1. A 200x100 source therefore gives a
                            // 200x100 ellipse, not a circle.
                            html = "data:image/png;base64," + CutEllipse(image, new Rectangle(0, 0, image.Width, image.Height), new Size(image.Width, image.Height));
                            // The cache file is written only after encoding has succeeded, so a
                            // failed download or decode leaves no file behind and the next call
                            // for the same id tries again.
                            File.WriteAllText(cachePath, html);
                            return html;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in reading the cache, downloading, decoding, drawing or writing the
                // cache returns this second fixed embedded data URI; the exception itself is
                // discarded and nothing is cached.
                return "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAY8UlEQVR4Xu1deXhU5bl/33NmJrMlJCwJO2HLBBAQBUQtoNd9wVur1grVDNpbvV2t1VZbvWrFpbfL1a7W5wqJC9alWivueCEbISAEAiGZAFkAISF7Mvuc8733OaFBSCaTc2bOmXNCmefhD5587/473/q+34dwBv5erQ1OC5OYi4AuInQhRy4gsAORnRDtHICNAOxw4p/08yOAnwEEkMgPiH5A8BNDDyJ5CMhjQb5mVY617kxzFw53g15qIgfr9l+CwK0gxi4GRBcAmDWyKwJEHuS4UgL2Hpdm33zHWPRpJCspbIclAF70eOfzxC0HpEsBcQUQ8EnxVn8hCCIQvQeEm0RkhXe5nLt10SMBocMGAGur/BcgR9dwHF5NABckYLNmpAhQzhh9RAw/vHOOvVwzQSoyNjQAhkPQB4vFcAGDIQFQUBu8noB9GwhWqAh2/VghvIfAvZCXY92gnxLRJRsKAGdc4AfOGQwHBEMA4IwPvIGBoCsA1tUHsjEMDwHQt43WNSZHH3yBLPD06qm2huTIGyhFNwDke3zfRcAHCWCiXsYbQS4CHCGgZ9wuxx/10CfpACjw+L/CgB5CwGv1MNioMgnoAw7w6TyXvSSZOiYVAPk1vp8D4ppkGjjsZBE97M51PJksvZMCgJc94fkMhTVEcH2yDBvOchBhA0emh293WTTfWdQcAOtqfPfgia9+1HAOig66txHRw6tzHc9rKVtTAOR7fAUAeIeWBpz5vOklt8uRp5WdmgEgvzbwCRBdoZXi/1J8ET9159iu1MJmTQCQ7/HvBIAFWij8L8yzwu2yn6e2/aoDIN/jPwQAk9RW9Cy/Xg8cdrvsk9X0haoAyK8N+KSsGzUVPMurnwcQ/e4cm0Mtv6gGgHUefxMCZKml2Fk+g3uAAJpXu+xj1fCRKgDIrw18DESaTFLUMPKM5IH4iTvHdlWitiUMgIJa/7NE8MNEFTlLr9wDiPBcXo79XuWUX1IkBIACj/9pAngwEQXO0ibmAQR4Js9lfyheLnEDIL/Wfz8Q/CpewWfpVPQAwgPuHPuv4+EYFwDyq71XAsd9HI/AszQaeYCxq9yznJ8o5a4YAOvrvFnhCH4CgPOUCjvbXksPUKXFTFeunOZsViJFMQAKPIGXCOh2JULOtk2OBxDw5TyXTdHZiyIAnB33kxPIhKQonA/IBoCUyUMAxQkpd5Y4KR5AgKVyM4tkA2Cdx/f+2TSupMQvYSFSetlql+M6OYxkAUBK4ATAP8hhaNQ2Fgh1Z4oNdQ7yBlOoK2JnPcwEEaKeEBcGO/nMI01e00irz5Se6jOlZwT51DFGtUWeXvQ9OYmmQwJASt3mwlQ83LJ301hL48zIjsYs1sCnsvZME0RmRnMcaw95mQjOaH/rMmeVVqcvT2l0nLtQntON00rKNmYWXDpUyvmQAMj3BP4yXPL2bdTTNjtcWjVZ3Ge3U4+soIkd4QYSKDtW6Aiwpc2Wve+Ac5FjeIEBX3C7bHfHsi0mAHordoi9ZxxcD67JeeFPilzCtikciVOU6Ct2C5UUEmXvaUQ46949Iy7r2T/i4guVyNGrLSK3IlZNYkwA5Nf6/2H0As3pQsW2BeFPLSkUODceJ0daQy1IoHi895kyyneOXGE9as+dH4/cpNEgvOfOsd8wmLxBAWD0r99MIe8VwfxdGazpK/E6k4gOiq3h6fHSS3TNtumFm7PuWp4ID61pY/UCgwLAyF//RNGz68LQO2YLheYk4jwS2GaxI3JJIjwk2hBnq9ww6cEZApqNmQ0VoxeICgAjf/2LQxsKZwo7LgYAU6KBo4CwSfSKlybKR6JHgNDGcffUt6ZMzlWDn9o8BusFogLAqF//ZcGXC8eKdap1t2JXpIrCLKFepH+gNmd9q6rZNk1VnqqAYZBeYAAApGtZOBNsVUWoikyuDOUXjhEaVQs+EFUKrWHZs38lphSNXb3nmHXmXCU0yWjLBFjS/+6iAQAo8AQeJaDHkqGQXBn/7PbVCz4AiEFWSD0RVXmeak9p5sqKI/ZzDFUbgYCP5blsj5+qZxQA+Lca6RauXGFb2fmhD1Vfc4ud4QMUoRlyQRhPu+1jbtpW5zh/cTy0WtBIF1fluexLBgWA0bp/rYJPDHaIbaHztXByf57bR924rS51kWFA0H8YOK0HWFfteww5fDQZjhlKRgZrqrsm8EIGAmUM1Vbp3ykgFoteYalSunjaS0vEv09+RJO5Rjz6EKPHV89ynBziTwNAgcc43f+1gT+XZrDj0nJP1R8R1IitoaQu1Q6kLi7cMeqrms03lDio/zBwEgD51b7zgcPPlTDTqm2uUF52fugj1cd9SV/mE7Yxv5jULpmAO/7hxPuCPaaRqtb1xe1/Rgvdsxw7JPovAVDj/wkg/DJupioS3up7utoE4VkqsuxjVSW0JLZ7GK9OrSmTij4b95/L4qVXlY7gp+5c+3+fDgCDlHfNiZSWnhveqHrXLxlLfrFc9Am63TO8ZfQ3dh52zlO9xFsxOE4pK+vtAV6saUnl0NGJAJxiZioT3BT4zU4r86rvJLTsFtqEdBADio6L1TSvxzxq6wcTfnzaMkxN/nJ5EQBj5Eu/K3dMTy8ACvb7byYGb8ploFW7bLHy84uD78hK5FCqA6VfsR2tOU5hz2+1GFpkq7Nx3N2etpQp0psGuv6Qg1vyZtrf6gVAfo3vfwHxLl01AoCrgmuLRouHVR8n0ZxZBJm39/Jl7ZWV4qENui3LvrDlFJZkufVfERC96M51fKsPAHsA8Ry9AXCb7xdNHJAqde+n2NLOjc3rIH70yXN/8eCr5aynUZe5AEO+8c0pT+g2DJ30C9Fed65j7gkAePxhDZ9ZkYWryUL1zqWhN1Qf+zF18VZIWzpg3BX2/aGYwt1J2Qzq74CSzG/u+sI+O64MJlnOlNco4nbZLSg9sBQhdlAejXatlgdfLZwoHlC3a0yZsAdHf2PQU7nIwb++Bj11t2lnVXTOTXbX5sLMvIQTURLV24zcdFzn8V2LgO8nyixR+hX+P5SlUZtqmz+E5kPc+B8MufEiHvnkHdb6+Y2J6q+EPsLbKt+epP/2MAFdh/ke/48A4LdKDNCi7a3+X+41UVCleQhFcML9sl8OY81bNovHCueDBucO0XwlIF/3tylPTNPCjwp53ofragLPI1LM3HGFTONqvsr/i+NAlBkX8SlECHgUxn3fCZw5TQkvFmg6IDa+exyCbRcpoYunrVRn8Eb2k4ozkeORFYuGCP+C+bX+TUCg+3i0yndankJcthKaqvixd9mJc06Ni4G0TGwqKWXNpeOJxLh5yJAtvJ79VMI5jTLkxG6CsFkaAqTnzZJ6OBJNq4QBwKXshdG3mtA8JvGTPsHbEql/pxp8h6WlYkrCjo7C4PXsp7Rgq5TnNsyv8RliDyAhAFiyinHULecCl5Kq1AMx2wdbG4Tmkgbq9GQDiTHLx5TKNQQAiPbiOo//IALoPiGJGwD2+YWYcbm6y8d+0UQSg+x42XaxZYeDBJ8qexVGAAAB1GGBx3+UAMYpRbDa7VcFf/M5iF755wDm0aVc+qXpZJmc1BRs8h3Zzzr2tlD3ARuFu6VVi+zVRp/P0JJR8dfxD+ieMIoAx6Q5QCcAjFA7oEr5rUr3+jmhtZ51Fh6FUKO0JIu2IugEPrWWG7GcJ5srKTl9Me0gMcI69u2FLk8XC3eZQPDZSAylARNGAVAaAfYgoheQ9yOaAlzWIi835uLZhGh9tdNphCqiLgkAum8DS06+Jc1XlcLRia+ZhCCIbcco3NIB4eM+4CwcWKdmomVC1Bp/pWDTu32IYdWb3Y6k9lyD2ByRABAAAKveTrk61b9pNM9UKdPS25ah5LeK3KaPeuxGsDUoAeAYAKh9AjeUDwb8/SJ74LNpFvEyxYTDkKAuzH+2xW8zgq1NmO8JVANQ4mvnBANxjjVSfK41pMvpXIKqKybfFUwp3hs0G8BWrJF2AsuAQPc0pYlmcdcljvgueVAcAZ0JNvtsu45EeL2Pg6WU4K1SD/AhAF2ts096xX8z3dsKAKONoIuGOrS+0uk0iI34kTQHeA0AvqGhwbJZX+P0bxxlYpfLJhiGDdsEbuOHXrtRbPwr5tcG/gxE9xjBlzMsQvESe9AAY6N23tjqtxYfCJuMYSPi81jgCTxNQIZ49IFHCN42wus9g4eB1te6nE6R9F92SxBHwGewoNp3N3Go6fOkSr6n61J9JRk8xX3xkxJZyW7bIWLJ+z0Ow9iGjO7BVzzhRQII25LtjMHkTbFEdiy1J6d0O9k2F/tTdjSGzfpvYf/TcBOYFuOmTWRqHB+IJNsZseRd4wwUjzKJxhgnVXJMm8AXf+i1GcqmKUdt5r66gEpANMydNhkcq78uLZCerBw9lWIcgw12vN9t6+xgnJZZRsrMINrjznXMO1Ea5gnkE5BmL1Qr0+xE64vswcJpFkHTc/549IqHpi5sKtzitxrKFgQsyHPZ3CcAUOP/ISE8G49xWtFIK4Jb0nwNJtR/mzoRGwXCmje7HdlGmfn32YIE9+bl2p87MQTsCywDngoTMVQL2klmoWa5IyiVdClOutBCnzh4Rgp91oOHIybdz1oG6C7icvdsW1EvAN6oIqffFOiJw0DNSeZbI1Vzrfpc6pCocXuCKVW7g2YjnPsPMMUu2FK/Pge9p94QsgUQVKvMSdR5p9IvcwSrJ5sFXcu6ldpzKGKqLvJZjakzQZk7195b//AlADyBhwDIELnK0Zx9faq/Ip1nuufRyQFCp8hVbOixG1hX/JnbZXv6NACsq/bORY6rlGOgXm1uSPNvSuOMnTXUzbhN/+g2RLbPoGEixuatnuXccxoAeieDHl8lgHH2A6JZMNcSfmO+Pfx1vUAYS+5uv+WNPWGLIXX7Um/a43Y5Tl6Qcdo9gfm1/l8Bwf1GdO6pOo3lxc2XOgNjeQRDzK5FgppNXltTk8jrXmI3ZOwQfu3OsT9wcjl4KsG6fd4rkOcUP0A8pFANGtiQGq5KDTQ5OaZrNpOXcVs/7rGNDRCqWjmkgct6WZLIrlw92/lpVAD0DgM1/lpAGDbp17OswpZ51nCqGVhSt7IjwO2pDFp6qoMmzauJVQMDwX53rj3nVH4DbgvPrw08AUQPqyY0SYzOt4WKciyRyTyCpl+iSNBQGzYf2hFIUf0yK81dhbjGnWN7JDYA9genA6MKAFK30FJz6wBSOOq4wBbanckLI60cqHoTWJBB5XHR1F4eSJkfYqj6Bdbauwd7gMMF7pnW064Div5mkMf/OwL4vvZKaSfBhtQ+xRKpzzaL4ZFmNpEjmqREGkM83B7hjjREeEtj2Dw1QDhSCb3R2iLA7/Nc9h/01ysqANbu853H8dh7mfCZ8nOaACbZ8IgJ2Ng0ntpH8KzdyUHYgtTN8VwTI9a822e6WwCu6Ysg2bojMOpMsV2yg4l0/p2zHTtlAaB3MujxFQDgHcPRCRkpWDfZwR9NT0FhjBXBYeZHEpE0sbXJtCcgEhwKitDWGhTDnSEyHfKJ4ztCpHsZvUz9+zWjl9wuR9Tj/sEfjqzpuZSQ/7/4BCafaqyN3+tK51onO/kZCDBRCw0I4EhbkNUf8jJuX0dwCgOTJnLU1h1J/Le83NRN0fjGfDp2XY3v74j472orpBY/M3YdyjRtrcvAqlHnTfnZcQBISr0dEYV2H/6Fx8uyjzWzpeN84nhVJ5xq+UfiQ0Tvrs51fHUwnrHfDvYELgOgjWoqpAavkXzV9iy+RLBg+6K+BySnjLrl7+mOcwY1VA25fTzafbs+Pdz2zhW9/0cQwixje7O41NQuzpH0MdgPL3e7bJ/FBYATcwG/dIegdJeg7r9U/mDlBH6jLwXbBxxbW81jmz6ueLbeG2xKX7Hwed/cybfJv21EhmUV9fnbP6n4sXXC6Au8c7MXRT02D9HIsi/Eyx094nSj9Aj/43bZ74tlXsweQCJ86QBlMjFYDECn7SDJ8JlqTSzQ3TTF8vZ+Ox4bNKv2eGfd/tLq9Sd3MOdNWbn5a0teTnhvnoix10tvLKr5YkMfr/YVi3860sQPnqTkp3HF9eGbZwvg1HElgbUcb116xwyUhsZBf0MCoLcXqA2sBqK1qkVUAaNR3M7y8eaNYzgQY87Adx7cUNp4fNdpL42k27PLVy57NytzxDlx7Q4eOPZx5dvltzN/qO20St752VfvnDZuYczLohiYaw5Fbgh2sRx9qoAR73Tn2NYN5WpZADgBAv9bQHDTUAzV/PtU85uFaZy8C6Q/2vG7HYFw94CiCw75o5fNf6bhYtd9ivbs393+rcKKunVSV2/pb1OaI6vssnn/ISd7KnRcXFR+TLg8udvGCH9z59hvlhML2QB46WB4IRPFYiBKynUyuebni1O4DtmFFO+UrekGgEGvh52edXnhymXvLeE5S8yLH5u7KuteK7mxpdPbEOM9Aey48cKfy94O7mHZhXWR25KTFo4Y5Hh+6R3TLbJegJMNAAlNyXpYMtfy/Acp2HGtHAT3tXmnbM2Qza2WjMqblrwMM8ddE3WSVrjvydLCvY9PZyQOeWXOjRcqOy+TJog14bvl9BpD2hGrQf+HIYdipggAErOC2sCLRHTnUIzj/fscy3NFJvQr7jLlAKBXJ4TQwml3b71+4Z9OfpGhSJf31eIbdh5qKZEtVykAJNEC2XZVhe/VbE6AiGvzcmyKnv5RDIAP9lNKCwsUavHA9JyU3+81gTeuK+NlA+CfyBydmlO2avl7E4617257d9tdKSGhZ7YS0MYDAIl/iEaU14S/o/pzNdKLoGM42/JrZ2JIiR2KASAxf/VgcGZEYLVKBA3VNse8ttrGNcedRq0UAJI+Y9KyN4bFgKXL1yz7y++zI14ASPSdbNbmxshXE16inupTs4nLWTXdun8oP/f/e1wA6F0VqLhLONX8+tY0ri6h1C4lAOAQD86bdm1wauaC3qKN6sOFxTVHiiX5siuQEgGA+iCIvdsXCxRxA0CtSWEmX1Y6zrQ54ZdC5QIg3TmufEnOzefYUkY4TnVMl6+5vrjqle6IGJgv5ytKFACSjGPCJaXHxQsTsl3ppE+1HqCPUSIPTpjRe3yW+U9+xMSvYv9H+TP1IhNilF9jR86Ei6rnTL405n5AWfVrm5s6D8bsnnnOVH/DBQ8mXOpNxDdUR75jj5AzvpdSEDa7cxKrQUioB0gUBDPMLxc5uCOKx99oX+jHO3+3zR/qjvrwhc2SunWx6+aRI50TZG1nNzTvLN/T+Gm6IEaivvBpt2Z8ftWC76py1uBjE4sORE48aqnop0LwTyyKVPop7QlG8nu2TzJtUO30bMu+1wqbuw4O2GyZMCr3/cU5N1+n1MyIEOwqr31rV0tXwwCeWekzSy6adatqd/0cFq7f3i7Ole8LlYKvKgB6J4YK3h9yWV7YYkX1HmiqPlxUUnOk6JSgYOuimTfunTh6dkKzbak3qKj7QKrzO7klnDtx6ZZZk5Yr2lqOBcAgjdriCX9bHj8Vg686AOSCwIFf1MywvKRqVY832HFkW+1bDV2+5q/YU0aUXL7gOwt55FXZtpZ6g892v1AbCHcvGuHIKlmcc3O205qhajbQgfAdNT6aENsnKgdfEwDIAcE082uFqdzArlVpNx2tvQQEtYPTJ0dL3kOeF2gQfM0AcGKfwPcUAD7UP0gmDLbOsTxLAKT7u3lqAE49HthSFfoeFy2HgAieW51rv1c9WV9yUm0SGE25aM/SZplKPxvLFyUld08Lh2nJs0VcuOWocMVpcwFibNXqWc71WsnVFACS0msP+CdxIpQCQG9hxpyUP5aYoFu1GbRWjtGDrwhWz97Qj3qXngTUjBx/cf9KHrX10hwAfQpLCSUm8M+bY3lu2BSequ1sOfz2hb93IEJOj9vluF5O+0TbJA0AkqKb6tZvSueqE1qWJWqw0emlg6JLp61M2ntCSQWA5Pydhx4dzzH2BAFollNg9CBH1Y/gDSL2k/OmPdmYTP2TDoA+43bUPbKU4+G/gMAojyck0+8nZSHgVuTZ4/MnrflIDwV0A0CfsRX1j7gR8SHSMe1cD8cDQCMQPLtg6hO63tCqOwAk5+9vezTN56P7gdEDZIA3DDUGRFgKPM9Fnpk35ZkOjWUNyd4QAOjTclfDIwsA8HYAWkkAWUNqP4waIEAzAK4XQHhlYfZTA8q09TLFUADoc8LupscyWUhcCQArgUD+KZleXowlF2E7AKznUvj188c+FrNKRw/1DQmAUx2xq+HhrwFyK4koqUUpiQYDEf8GxNafm73m7UR5aUlveAD0Gb/n0KMLRUYrjTw89HXzPIfr505+XFZhhpbBlcN72ADgy1XDY+lEwjKO45YR0jL9hwgqYQSfAXBlEQHLlsx8XKpQGja/YQeA/p6tqH8snePYUpFoMRItBkRpziC7bEthpDqAaDshbuMRtwXCWDjcAt7f3mEPgGgBrDj48Ew0gQsAx4uMxnOA45CDcYxgNIfgJIJUAkhFgt6r8AihBwF6EKGHEXg5hFZicIwBHeM5PApAR0kAz4LpaxTn3SsEWNKb/z+BuoDGcbuxJQAAAABJRU5ErkJggg==";
            }
        }

        /// <summary>
        /// 切掉内部的椭圆图
        /// </summary>
        /// <param name="img">源图</param>
        /// <param name="rec">矩形范围</param>
        /// <param name="size">边角区的大小</param>
        public static string CutEllipse(Image img, Rectangle rec, Size size)
        {
            // A new Bitmap defaults to 32-bit ARGB with all pixels transparent, so everything
            // outside the filled ellipse stays transparent in the final PNG, which is what
            // produces the round shape.
            Bitmap srcBmp = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(srcBmp))
            {
                // The texture brush samples only the rec region of the source image;
                // WrapMode.Clamp stops the texture from repeating past that region's edges.
                using (TextureBrush brush = new TextureBrush(img, WrapMode.Clamp, rec))
                {
                    // Scales the texture so the rec region maps onto the whole output bitmap. For
                    // a 400x400 rec drawn into a 100x100 output, both factors are 100/400 = 0.25;
                    // the float cast keeps that division from being done in integers, which would
                    // give 0.
                    brush.ScaleTransform((float)srcBmp.Width / rec.Width, (float)srcBmp.Height / rec.Height);//将画出的图象缩放
                    // Antialiasing blends the ellipse edge with partly transparent pixels instead
                    // of a hard stepped outline.
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The ellipse is inscribed in the full output bounds starting at the origin,
                    // which is also where the texture starts, so the image is not shifted inside
                    // the shape.
                    g.FillEllipse(brush, new Rectangle(Point.Empty, size));
                }
            }
            // AddBorder draws into the same bitmap and returns it, so reassigning keeps a single
            // instance, which the using block disposes once the base64 text has been produced.
            srcBmp = AddBorder(srcBmp);
            using (srcBmp)
            {
                return ImageToBase64(srcBmp);
            }
        }

        /// <summary>
        /// Draws a white elliptical outline directly on the given bitmap and returns that same
        /// bitmap, so the caller's ellipse and the ring end up in one image.
        /// </summary>
        public static Bitmap AddBorder(Bitmap Backbmp)
        {
            // The ring width is 5 percent of the bitmap width; a 200 pixel wide bitmap gets a 10
            // pixel pen, so the ring scales with the image size.
            var Width = Convert.ToSingle(Backbmp.Width * 0.05);
            using (var backG = Graphics.FromImage(Backbmp))
            {
                using (Brush b = new SolidBrush(Color.FromArgb(255, 255, 255)))
                {
                    using (Pen p = new Pen(b, Width))
                    {
                        p.DashStyle = DashStyle.Custom;
                        // The ellipse bounds are 3 pixels narrower and shorter than the bitmap,
                        // keeping the outline inside it. A pen draws centered on the path by
                        // default, so half the stroke width lies outside these bounds. Math.Abs
                        // keeps the size non-negative for bitmaps smaller than 3 pixels.
                        backG.DrawEllipse(p, new Rectangle(0, 0, Math.Abs(Backbmp.Width - 3), Math.Abs(Backbmp.Height - 3)));
                        backG.Dispose();
                        return Backbmp;
                    }
                }
            }
        }

        /// <summary>
        /// 把Bitmap 转换成Base64 文本
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static string ImageToBase64(Bitmap bmp)
        {
            // Encodes the bitmap as PNG in memory, which keeps the transparent corners, then
            // copies the whole stream into a byte array of exactly the stream's length before
            // base64 encoding. The returned text has no data URI prefix; GetCircHeadImg adds it.
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            byte[] arr = new byte[ms.Length];
            // Save leaves the stream position at the end of the written data, so it is reset to 0
            // before Read, otherwise Read would start at the end and copy nothing into the array.
            ms.Position = 0;
            ms.Read(arr, 0, (int)ms.Length);
            ms.Close();
            return Convert.ToBase64String(arr);
        }
    }
}
