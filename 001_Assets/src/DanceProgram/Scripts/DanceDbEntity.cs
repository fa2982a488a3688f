/*
 * Holds one dance record as plain public fields: file id, path and URL, names in several
 * languages, music names, dronenum, duration, ids, versionCode, max_height, bookType, danceType
 * and isHead. An instance is built either through the full constructor or empty and then filled
 * through the get/set pairs, which are thin wrappers over the public fields. toString gives a
 * one-line text dump of every field.
 */
using System;

namespace Communication
{
     public class DanceDbEntity 
    {
      
        
       /// <summary>
       /// id is a long while danceId is an int; they are separate fields and nothing in this class
       /// links one to the other.
       /// </summary>
       public long id;
  
       public String fileId;
       public String fileFullPath;
           
       public String fileUrl;
       public String musicNameEn;
       public String nameEn;
       public String nameTw;
       public String nameKr;
  
       public int dronenum;
   
       public int duration;
      
       public int danceId;
          
       public String musicName;
          
       /// <summary>
       /// versionCode is stored as text, so any ordering or comparison of versions is left to the
       /// code that reads it.
       /// </summary>
       public String versionCode;
    
       public String name;

       public double max_height;

   
       public int bookType;
   
       public int danceType;

       /// <summary>
       /// isHead is the only field the full constructor does not take, so it stays false unless it
       /// is assigned directly, yet toString still prints it.
       /// </summary>
       public bool isHead;

       /// <summary>
       /// Copies each argument into the field of the same name with no checks: null strings stay
       /// null, and negative or zero numbers are kept as given.
       /// </summary>
       public DanceDbEntity(long id, string fileId, string fileFullPath, string fileUrl, string musicNameEn, string nameEn, string nameTw, string nameKr, int dronenum, int duration, int danceId, string musicName, string versionCode, string name, double max_height, int bookType, int danceType)
       {
           this.id = id;
           this.fileId = fileId;
           this.fileFullPath = fileFullPath;
           this.fileUrl = fileUrl;
           this.musicNameEn = musicNameEn;
           this.nameEn = nameEn;
           this.nameTw = nameTw;
           this.nameKr = nameKr;
           this.dronenum = dronenum;
           this.duration = duration;
           this.danceId = danceId;
           this.musicName = musicName;
           this.versionCode = versionCode;
           this.name = name;
           this.max_height = max_height;
           this.bookType = bookType;
           this.danceType = danceType;
       }

       /// <summary>
       /// Leaves every string null, every number zero and isHead false, so the object can be filled
       /// afterwards field by field or through the setters.
       /// </summary>
       public DanceDbEntity()
       {
       }

       /// <summary>
       /// Each get/set pair below reads or writes its public field directly, with no validation or
       /// side effects; assigning the field and calling the setter are therefore equivalent.
       /// </summary>
       public long getId()
       {
           return id;
       }

       public void setId(long id)
       {
           this.id = id;
       }

       public string getFileId()
       {
           return fileId;
       }

       public void setFileId(string fileId)
       {
           this.fileId = fileId;
       }

       public string getFileFullPath()
       {
           return fileFullPath;
       }

       public void setFileFullPath(string fileFullPath)
       {
           this.fileFullPath = fileFullPath;
       }

       public string getFileUrl()
       {
           return fileUrl;
       }

       public void setFileUrl(string fileUrl)
       {
           this.fileUrl = fileUrl;
       }

       public string getMusicNameEn()
       {
           return musicNameEn;
       }

       public void setMusicNameEn(string musicNameEn)
       {
           this.musicNameEn = musicNameEn;
       }

       public string getNameEn()
       {
           return nameEn;
       }

       public void setNameEn(string nameEn)
       {
           this.nameEn = nameEn;
       }

       public string getNameTw()
       {
           return nameTw;
       }

       public void setNameTw(string nameTw)
       {
           this.nameTw = nameTw;
       }

       public string getNameKr()
       {
           return nameKr;
       }

       public void setNameKr(string nameKr)
       {
           this.nameKr = nameKr;
       }

       public int getDronenum()
       {
           return dronenum;
       }

       public void setDronenum(int dronenum)
       {
           this.dronenum = dronenum;
       }

       public int getDuration()
       {
           return duration;
       }

       public void setDuration(int duration)
       {
           this.duration = duration;
       }

       public int getDanceId()
       {
           return danceId;
       }

       public void setDanceId(int danceId)
       {
           this.danceId = danceId;
       }

       public string getMusicName()
       {
           return musicName;
       }

       public void setMusicName(string musicName)
       {
           this.musicName = musicName;
       }

       public string getVersionCode()
       {
           return versionCode;
       }

       public void setVersionCode(string versionCode)
       {
           this.versionCode = versionCode;
       }

       public string getName()
       {
           return name;
       }

       public void setName(string name)
       {
           this.name = name;
       }

       public double getMax_height()
       {
           return max_height;
       }

       public void setMax_height(double max_height)
       {
           this.max_height = max_height;
       }

       public int getBookType()
       {
           return bookType;
       }

       public void setBookType(int bookType)
       {
           this.bookType = bookType;
       }

       public int getDanceType()
       {
           return danceType;
       }

       public void setDanceType(int danceType)
       {
           this.danceType = danceType;
       }

       /// <summary>
       /// Builds text such as DanceDbEntity{id=5, fileId='a', ...}: string fields in single quotes,
       /// numbers and isHead bare, and a null string shows as nothing between its quotes because C#
       /// concatenation treats null as empty. Being lowercase, it is not an override of
       /// object.ToString, so string interpolation and logging use the default ToString instead;
       /// callers must call toString explicitly.
       /// </summary>
       public      string toString() {
           return "DanceDbEntity{" +
                  "id=" + id +
                  ", fileId='" + fileId + '\'' +
                  ", fileFullPath='" + fileFullPath + '\'' +
                  ", fileUrl='" + fileUrl + '\'' +
                  ", musicNameEn='" + musicNameEn + '\'' +
                  ", nameEn='" + nameEn + '\'' +
                  ", nameTw='" + nameTw + '\'' +
                  ", nameKr='" + nameKr + '\'' +
                  ", dronenum=" + dronenum +
                  ", duration=" + duration +
                  ", danceId=" + danceId +
                  ", musicName='" + musicName + '\'' +
                  ", versionCode='" + versionCode + '\'' +
                  ", name='" + name + '\'' +
                  ", max_height=" + max_height +
                  ", bookType=" + bookType +
                  ", danceType=" + danceType +
                  ", isHead=" + isHead +
                  '}';
      }
    }
}
