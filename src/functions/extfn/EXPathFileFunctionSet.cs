/*
 * Implements the EXPath file module: the constructor registers each function name and arity, and
 * each one maps to a nested SystemFunction subclass whose call method reads its arguments and acts
 * on the file system. Every path goes through toFile, which resolves relative paths against the
 * expath.base.directory property or the current directory. Checks such as toExistingFile,
 * checkReadSource and checkWriteDestination raise errors before any work is done. Failures become
 * XPathExceptions whose error code is a QName in the file namespace, built by error() or
 * handleIOError. The shared state is the singleton instance and the NEWLINE separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.serialize;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using File = Saxon.Ejava.io.File;
using FilenameFilter = Saxon.Ejava.io.FilenameFilter;
using FileNotFoundException = Saxon.Ejava.io.FileNotFoundException;
using UnsupportedEncodingException = Saxon.Ejava.io.UnsupportedEncodingException;
using Properties = Saxon.Ejava.util.Properties;
using Result = Saxon.Ejavax.xml.transform.Result;
using StreamResult = Saxon.Ejavax.xml.transform.stream.StreamResult;

namespace Saxon.Eej.functions.extfn {

/// <summary>
/// Implement the extension functions defined in the EXPath specification for file handling:
/// see http://expath.org/spec/file.
/// This is recognized only under Saxon-EE
/// </summary>

public class EXPathFileFunctionSet : BuiltInFunctionSet {
    /// <summary>
    /// Single shared instance. The private constructor runs init() once, so every registration is
    /// in place by the time getInstance hands this object out.
    /// </summary>
    private static readonly EXPathFileFunctionSet THE_INSTANCE = new EXPathFileFunctionSet();

    /// <summary>
    /// Function names and error codes share this namespace; ERROR_NAMESPACE below has the same
    /// value.
    /// </summary>
    public const string NAMESPACE = "http://expath.org/ns/file";

    public const string PREFIX = "file";

    public const string ERROR_NAMESPACE = "http://expath.org/ns/file";

    public const string ERROR_PREFIX = PREFIX;

    /// <summary>
    /// Local parts of the error-code QNames. error() puts each one in ERROR_NAMESPACE under
    /// ERROR_PREFIX, so not-found is reported as file:not-found.
    /// </summary>
    private const string ERROR_PATH_NOT_EXIST = "not-found";
    private const string ERROR_PATH_EXISTS = "exists";
    private const string ERROR_PATH_NOT_DIRECTORY = "no-dir";
    private const string ERROR_PATH_IS_DIRECTORY = "is-dir";

    /// <summary>
    /// Raised when no reader or writer can be made for the requested character encoding name.
    /// </summary>
    private const string ERROR_UNKNOWN_ENCODING = "unknown-encoding";

    // based on EXPath's own definition
    public const string ERROR_INDEX_OUT_OF_BOUNDS = "out-of-range";


    /// <summary>
    /// Code for general read, write, delete and move failures. handleIOError and the line
    /// iterator's error handler also attach it.
    /// </summary>
    public const string ERROR_IO = "io-error";



    /// <summary>
    /// Get the singleton instance of this function set
    /// </summary>

    public static EXPathFileFunctionSet getInstance() {
        return THE_INSTANCE;
    }

    private EXPathFileFunctionSet() {
        // Registration has to be complete before any lookup on the set, so it runs inside the
        // constructor.
        init();
    }

    /// <summary>
    /// Parsed with the invariant culture, so the decimal point is read the same way under any
    /// locale.
    /// </summary>
    public static readonly BigDecimalValue VERSION = new BigDecimalValue(
            Singulink.Numerics.BigDecimal.Parse("1.0", System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture));


    /// <summary>
    /// Register the functions in this set
    /// </summary>

    private void init() {

        // Each register call gives a local name, an arity, the implementing class, the result
        // type, the result cardinality and property flags. The chained arg calls give each
        // parameter's position, type and cardinality. Functions that change the file system carry
        // SIDE | LATE, most queries carry LATE alone, and base-dir, current-dir and the three
        // separator functions carry 0. Several arities of one name, such as append with 2 or 3,
        // map to one class, and that class checks arguments.Length at run time.
        register("append", 2, typeof(FileAppend), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, AnyItemType.getInstance(), STAR, null);

        // The third argument is an element of serialization options, which FileAppend reads
        // through SerializationParamsHandler.
        register("append", 3, typeof(FileAppend), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, AnyItemType.getInstance(), STAR, null)
                .arg(2, NodeKindTest.ELEMENT, ONE, null);

        // Takes exactly one base64Binary value, whose decoded bytes are added to the end of the
        // file unchanged.
        register("append-binary", 2, typeof(FileAppendBinary), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null);

        register("append-text", 2, typeof(FileAppendText), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        // The optional third string names the encoding; without it FileAppendText uses UTF-8.
        register("append-text", 3, typeof(FileAppendText), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        // The second parameter accepts any number of strings, and each is written as one line
        // followed by NEWLINE.
        register("append-text-lines", 2, typeof(FileAppendTextLines), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, STAR, null);

        register("append-text-lines", 3, typeof(FileAppendTextLines), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, STAR, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        // The result cardinality is OPT because an absent base URI, or one with no parent, gives
        // the empty sequence.
        register("base-dir", 0, typeof(FileBaseDir), AnyItemType.getInstance(), OPT, 0);	// really should be static

        // One absolute path per directory entry, hence STAR.
        register("children", 1, typeof(FileChildren), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("copy", 2, typeof(FileCopy), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("create-dir", 1, typeof(FileCreateDir), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // The three-argument form passes a parent directory to File.createTempFile instead of
        // using the two-argument overload.
        register("create-temp-dir", 2, typeof(FileCreateTempDir), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("create-temp-dir", 3, typeof(FileCreateTempDir), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        register("create-temp-file", 2, typeof(FileCreateTempFile), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("create-temp-file", 3, typeof(FileCreateTempFile), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        // Declared as exactly one string; FileCurrentDir always produces one from toFile(".").
        register("current-dir", 0, typeof(FileCurrentDir), BuiltInAtomicType.STRING, ONE, 0);   // Really should be static

        register("delete", 1, typeof(FileDelete), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // The boolean second argument turns on recursive deletion of a directory tree.
        register("delete", 2, typeof(FileDelete), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null);

        register("dir-separator", 0, typeof(FileDirSeparator), BuiltInAtomicType.STRING, ONE, 0);

        // Registers file:exists. The constant ERROR_PATH_EXISTS has the value exists, which is
        // also this function's local name.
        register(ERROR_PATH_EXISTS, 1, typeof(FileExists), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // Registers file:is-dir. The constant ERROR_PATH_IS_DIRECTORY has the value is-dir, which
        // is also this function's local name.
        register(ERROR_PATH_IS_DIRECTORY, 1, typeof(FileIsDir), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("is-file", 1, typeof(FileIsFile), BuiltInAtomicType.BOOLEAN, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // The result type is xs:dateTimeStamp, built by FileLastModified from milliseconds added
        // to DateTimeValue.EPOCH.
        register("last-modified", 1, typeof(FileLastModified), BuiltInAtomicType.DATE_TIME_STAMP, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("line-separator", 0, typeof(FileLineSeparator), BuiltInAtomicType.STRING, ONE, 0);

        // The three arities add, in turn, a recursion flag and a glob pattern that filters entry
        // names.
        register("list", 1, typeof(FileList), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("list", 2, typeof(FileList), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null);

        register("list", 3, typeof(FileList), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        register("move", 2, typeof(FileMove), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("name", 1, typeof(FileName), BuiltInAtomicType.STRING, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // The result is OPT because the path / has no parent and yields the empty sequence.
        register("parent", 1, typeof(FileParent), BuiltInAtomicType.STRING, OPT, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("path-separator", 0, typeof(FilePathSeparator), BuiltInAtomicType.STRING, ONE, 0);

        register("path-to-native", 1, typeof(FilePathToNative), BuiltInAtomicType.STRING, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("path-to-uri", 1, typeof(FilePathToUri), BuiltInAtomicType.ANY_URI, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("read-binary", 1, typeof(FileReadBinary), BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        // Arities 2 and 3 add a byte offset and then a byte length.
        register("read-binary", 2, typeof(FileReadBinary), BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.INTEGER, ONE, null);

        register("read-binary", 3, typeof(FileReadBinary), BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                .arg(2, BuiltInAtomicType.INTEGER, ONE, null);

        register("read-text", 1, typeof(FileReadText), BuiltInAtomicType.STRING, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("read-text", 2, typeof(FileReadText), BuiltInAtomicType.STRING, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        // Lines are produced lazily, and there may be any number of them.
        register("read-text-lines", 1, typeof(FileReadTextLines), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("read-text-lines", 2, typeof(FileReadTextLines), BuiltInAtomicType.STRING, STAR, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("resolve-path", 1, typeof(FileResolvePath), BuiltInAtomicType.STRING, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("size", 1, typeof(FileSize), BuiltInAtomicType.INTEGER, ONE, LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null);

        register("temp-dir", 0, typeof(FileTempDir), BuiltInAtomicType.STRING, ONE, LATE);

        register("write", 2, typeof(FileWrite), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, AnyItemType.getInstance(), STAR, null);

        // Unlike append, write without an options element falls back to the configuration's
        // default serialization properties.
        register("write", 3, typeof(FileWrite), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, AnyItemType.getInstance(), STAR, null)
                .arg(2, NodeKindTest.ELEMENT, ONE, null);

        register("write-binary", 2, typeof(FileWriteBinary), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null);

        // The third integer is the byte offset at which the data is spliced into the existing
        // content.
        register("write-binary", 3, typeof(FileWriteBinary), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                .arg(2, BuiltInAtomicType.INTEGER, ONE, null);

        register("write-text", 2, typeof(FileWriteText), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null);

        register("write-text", 3, typeof(FileWriteText), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, ONE, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);

        register("write-text-lines", 2, typeof(FileWriteTextLines), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, STAR, null);

        register("write-text-lines", 3, typeof(FileWriteTextLines), AnyItemType.getInstance(), STAR, SIDE | LATE)
                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, STAR, null)
                .arg(2, BuiltInAtomicType.STRING, ONE, null);
    }

    /**
     * Get the namespace of the functions in this set
     *
     * @return the namespace URI
     */

    public override string getNamespace() {
        return NAMESPACE;
    }

    /**
     * Get the conventional (default) prefix for the functions in this set
     *
     * @return the conventional prefix
     */

    public override string getConventionalPrefix() {
        return PREFIX;
    }



    /// <summary>
    /// Low-level function to open a FileOutputStream for appending
    /// </summary>
    /// <param name="file">The file to open an append output stream for</param>
    /// <returns>An output stream for the file, on which content can be written</returns>
    /// <exception cref="FileNotFoundException"></exception>

    private static FileStream makeFileAppendOutputStream(File file)  {
        // Opens the file positioned at its end, so writes extend the existing content. Callers map
        // a FileNotFoundException from here to the no-dir code.
        return file.makeAppendOutputStream();
    }

    /// <summary>
    /// Low-level function to allocate an output stream writer with a specified encoding
    /// </summary>
    /// <param name="stream">The output stream to be used for the writer</param>
    /// <param name="encoding">The required encoding</param>
    /// <returns>The output stream reader</returns>
    /// <exception cref="IOException">Thrown if it isn't possible to create an output stream with the specified encoding</exception>
    
    private static TextWriter newOutputStreamWriter(Stream stream, string encoding)  {
        // Wraps the stream in a writer for the named encoding. Callers report an
        // UnsupportedEncodingException from here as unknown-encoding.
        return IOUtils.newOutputStreamWriter(stream, encoding);
    }


    /// <summary>
    /// Normalize a path and convert it to a File object. If the path is not absolute,
    /// the current directory at the time of execution is used as a basis.
    /// </summary>
    /// <param name="path">the path</param>
    /// <returns>the corresponding File object</returns>
    /// <exception cref="XPathException">if the path is invalid</exception>
    
    private static File toFile(string path)  {
        try {
            File f = new File(path);
            if (f.isAbsolute()) {
                return f;
            }
            if (path.StartsWith("file:")) {
                Uri furi = new Uri(Regex.Replace(path, @"\\", "/"), UriKind.RelativeOrAbsolute);
                return new File(furi.LocalPath);
            }

            String baseDir = Saxon.Ejava.lang.System.getProperty("expath.base.directory");
            if (baseDir != null) {
                return new File(baseDir, path).getCanonicalFile();
            }

            return f.getCanonicalFile();
        } catch (UriFormatException) {
            throw new XPathException("URISyntax error in file path:" + path);
        } catch (IOException) {
            throw new XPathException("IO error in file path:" + path);
        }
    }

    /// <summary>
    /// Convert a path to a file object, checking that the file exists
    /// </summary>
    /// <param name="path">the path of the file</param>
    /// <returns>the corresponding File object</returns>
    /// <exception cref="XPathException">If the file doesn't exist</exception>
    
    private static File toExistingFile(string path)  {

        // Callers that need the target to be present come through here, so a missing path is
        // always reported as file:not-found.
        File result = toFile(path);
        if (!result.exists()) {
            error("No file exists at " + path, ERROR_PATH_NOT_EXIST);
        }
        return result;
    }

    /// <summary>
    /// Check that a file found at a given path exists, is not a directory, and is readable
    /// </summary>
    /// <param name="path">Path of the file to be read</param>
    /// <returns>A File object corresponding to the absolute path of the file to be read.</returns>
    /// <exception cref="XPathException">if the path represents a directory; if the file doesn't exist; or if the file
    /// is unreadable</exception>
    
    private static File checkReadSource(string path)  {
        // toExistingFile raises not-found before the directory test runs, so a missing path never
        // reports is-dir.
        File file = toExistingFile(path);
        if (file.isDirectory()) {
            error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
        }
        if (!file.exists()) {
            error("File not found: " + path, ERROR_PATH_NOT_EXIST);
        }
        return file;
    }

    /// <summary>
    /// Check that a given path represents a writeable object and that its parent exists as a directory
    /// </summary>
    /// <param name="path">the path of the file to be written</param>
    /// <returns>the corresponding File object</returns>
    /// <exception cref="XPathException">if the path is a directory or its parent directory does not exist</exception>
    
    private static File checkWriteDestination(String path)  {
        // Only the parent must exist, because the writer creates the file itself. For /out/a.txt,
        // the check is made on /out.
        File file = toFile(path);
        if (file.isDirectory()) {
            error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
        }
        if (!file.getParentFile().exists()) {
            error("Parent directory does not exist: " + path, ERROR_PATH_NOT_DIRECTORY);
        }
        return file;
    }

    /// <summary>
    /// Convert a path to a file object, checking that the file exists and is a directory
    /// </summary>
    /// <param name="path">the path of the file</param>
    /// <returns>the corresponding File object</returns>
    /// <exception cref="XPathException">If the file doesn't exists or is not a directory</exception>
    
    private static File toExistingDirectory(string path) {
        // Only existence is tested here, and a failure uses the no-dir code. FileChildren and
        // FileList test isDirectory themselves afterwards.
        File result = toFile(path);
        if (!result.exists()) {
            error("No directory exists at " + path, ERROR_PATH_NOT_DIRECTORY);
        }
        return result;
    }

    /// <summary>
    /// Throw an XPathException representing an error raised by the extension functions
    /// </summary>
    /// <param name="message">Error description</param>
    /// <param name="code">Error code</param>
    
    public static void error(string message, string code) {
        // Always throws, and the code becomes a QName such as file:io-error. C# cannot see that
        // this method never returns normally, so callers sometimes follow it with a return.
        XPathException e = new XPathException(message);
        e.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, code));
        throw e;
    }

    /// <summary>
    /// Throw an XPathException representing an error raised by the extension functions
    /// </summary>
    /// <param name="message">Error description</param>
    /// <param name="cause">Underlying cause exception</param>
    /// <param name="code">Error code</param>
    
    public static void error(string message, Exception cause, string code) {
        // Same as the two-argument form, but the underlying exception is kept as the cause.
        XPathException e = new XPathException(message, cause);
        e.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, code));
        throw e;
    }

    /// <summary>
    /// Copy the contents of a directory into another directory, recursively
    /// </summary>
    /// <param name="from">The source directory</param>
    /// <param name="to">The target directory</param>

    private static void copyDirectory(File from, File to) {
        // Recurses into each subdirectory, so the target tree mirrors the source. A source
        // subdirectory that meets a plain file of the same name replaces that file with a new
        // directory. A source file that meets a directory of the same name stops the copy with
        // is-dir, and entries already copied stay in place. Target files that already exist are
        // overwritten through copyFile.
        foreach (File child in from.listFiles()) {
            File target = new File(to, child.getName());
            if (child.isDirectory()) {
                if (target.exists()) {
                    if (target.isDirectory()) {
                        copyDirectory(child, target);
                    } else {
                        target.delete();
                        target.mkdir();
                        copyDirectory(child, target);
                    }
                } else {
                    target.mkdir();
                    copyDirectory(child, target);
                }
            } else if (target.exists() && target.isDirectory()) {
                error("Cannot copy " + child.getAbsolutePath() + " because directory " + target.getAbsolutePath() + " is in the way", ERROR_PATH_IS_DIRECTORY);
            } else {
                copyFile(child, target);
            }
        }
    }

    /// <summary>
    /// Copy a single file, overwriting any existing target
    /// </summary>
    /// <param name="sourceFile">The file to be copied</param>
    /// <param name="destFile">The destination file</param>

    private static void copyFile(File sourceFile, File destFile) {
        // The final true lets File.Copy overwrite an existing destination file.
        System.IO.File.Copy(sourceFile.getPath(), destFile.getPath(), true);
    }

    /// <summary>
    /// Arrange for a temporary file to be deleted on exit, if the configuration requests it
    /// </summary>
    /// <param name="context">The dynamic context</param>
    /// <param name="temp">The temporary file or directory</param>

    private static void deleteTempFile(XPathContext context, File temp) {
        // Removal on exit is arranged only when the EXPATH_FILE_DELETE_TEMPORARY_FILES feature is
        // true; otherwise nothing here schedules the item's deletion.
        if (context.getConfiguration().getConfigurationProperty<bool>(Feature<bool>.EXPATH_FILE_DELETE_TEMPORARY_FILES)) {
            temp.deleteOnExit();
        }
    }

    /// <summary>
    /// Delete a file, or a directory together with all its contents
    /// </summary>
    /// <param name="file">The file or directory to be deleted</param>
    /// <exception cref="IOException">if any deletion fails</exception>

    private static void deleteRecursive(File file) {
        // Children are deleted first because a directory must be empty before it can be removed.
        // The first failed delete throws, so everything removed up to that point is gone and the
        // rest remains.
        if (file.isDirectory()) {
            foreach (File child in file.listFiles()) {
                deleteRecursive(child);
            }
        }
        if (!file.delete()) {
            throw new IOException("Failed to delete " + file.getAbsolutePath());
        }
    }

    /// <summary>
    /// Throw an XPathException wrapping an I/O error
    /// </summary>
    /// <param name="err">The I/O error</param>

    private static void handleIOError(IOException err) {
        // Used where an IOException needs no more specific code. The XPathException keeps the
        // original exception.
        XPathException e = new XPathException(err);
        e.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, ERROR_IO));
        throw e;
    }

    /// <summary>
    /// Get a reader for a file using a specified encoding
    /// </summary>
    /// <param name="file">The file to be read</param>
    /// <param name="encoding">The required encoding</param>
    /// <returns>The reader</returns>
    /// <exception cref="XPathException">if the encoding is not supported</exception>

    private static TextReader getInputStreamReader(File file, string encoding) {
        // A Saxon.Ejava.io.IOException from opening the reader is reported as unknown-encoding.
        try {
            return file.getInputStreamReader(encoding);
        } catch (Saxon.Ejava.io.IOException) {
            error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            // error() does not return normally, but C# requires a value on this path.
            return null;
        }
    }

    /// <summary>
    /// Adapts TextLinesIterator to a file. The constructor supplies the base class with a line
    /// reader, the file's URI and a character checker that accepts the characters valid in XML 1.1.
    /// The reader is opened here, so an unknown encoding fails when file:read-text-lines is called
    /// rather than when its first line is requested.
    /// </summary>
    private class TextFileLinesIterator : TextLinesIterator
    {
        private readonly File file;
        private readonly String encoding;

        

        public TextFileLinesIterator(File file, String encoding) : base() {
            this.encoding = encoding;
            this.file = file;
            reader = new Saxon.Impl.Helpers.LineNumberReader(getInputStreamReader(file, encoding));
            uri = file.toURI();
            checker = IntPredicateLambda.of(new Saxon.Ejava.util.function.IntPredicate(ch => XMLCharacterData.isValid11(ch)));
        }

        /// <summary>
        /// Each line is a StringValue; the cast only narrows the declared return type.
        /// </summary>
        public override StringValue next()  {
            return (StringValue)base.next();
        }

        /// <summary>
        /// Builds the exception and returns it to the base class instead of throwing it. The URI is
        /// added to the message unless the IOException message already equals that URI, so it does
        /// not appear twice. Example: uri file:/tmp/a.txt with a FileNotFoundException gives
        /// "Failed to read input file file:/tmp/a.txt (FileNotFoundException)".
        /// </summary>
        protected internal override XPathException handleIOError(Uri uri, IOException err) {
            string msg;
            if (uri != null && !err.Message.Equals(uri.ToString())) {
                msg = "Failed to read input file " + uri + " (" + err.GetType().Name + ")";
            } else {
                msg = "Failed to read input file (" + err.GetType().Name + ")";
            }
            XPathException e = new XPathException(msg, err);
            e.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, ERROR_IO));
            return e;
        }
    }


    /// <summary>
    /// Returns the directory that holds the static base URI, with a trailing separator.
    /// </summary>
    public class FileBaseDir : SystemFunction {
        public override Expression makeFunctionCall(params Expression[] arguments) {
            // In a package that is not relocatable, the base URI is fixed, so the answer is
            // computed now and compiled in as a literal. A relocatable package defers the work to
            // call() at run time.
            if (getRetainedStaticContext().getPackageData().isRelocatable()) {
                return base.makeFunctionCall(arguments);
            }
            try {
                return Literal.makeLiteral(makeResult(getStaticBaseUriString()));
            } catch (XPathException e) {
                // A failure during this early evaluation is placed in the expression tree as an
                // ErrorExpression instead of being thrown while compiling.
                return new ErrorExpression(new XmlProcessingException(e));
            }
        }
        public override Sequence call(XPathContext context, Sequence[] args) {
            return makeResult(getStaticBaseUriString());
        }

        private static GroundedValue makeResult(String baseURI) {
            if (baseURI == null) {
                return EmptySequence.getInstance();
            }
            string result = _parent(baseURI);
            if (result == null) {
                return EmptySequence.getInstance();
            }
            return StringValue.makeStringValue(result);
        }
    }

    public class FileAppend : SystemFunction {
        /// <summary>
        /// Without an options element, the only serialization property set is method=xml. With one,
        /// SerializationParamsHandler turns the element into the properties. Output is added to the
        /// end of the file through serialize with append set to true.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            SerializationProperties params0;
            if (arguments.Length > 2) {
                SerializationParamsHandler sph = new SerializationParamsHandler();
                sph.setSerializationParams((Hej.om.NodeInfo) arguments[2].head());
                params0 = sph.getSerializationProperties();
            } else {
                Properties props = new Properties();
                props.setProperty("method", "xml");
                params0 = new SerializationProperties(props);
            }
            serialize(context, path, true, arguments[1], params0);
            return EmptySequence.getInstance();
        }
    }
    /// <summary>
    /// Implement the <c>file:append-binary()</c> function
    /// </summary>
    
    public class FileAppendBinary : SystemFunction {
        /// <summary>
        /// The path is checked only for being a directory; no existence check is made before the
        /// append stream is opened. A FileNotFoundException from opening it maps to no-dir, and
        /// other IOExceptions map to io-error.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            try {
                File file = toFile(path);
                if (file.isDirectory()) {
                    error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                }
                Stream outputStream = makeFileAppendOutputStream(file);
                Base64BinaryValue val = (Base64BinaryValue) arguments[1].head();
                // Writes the decoded bytes of the base64Binary value with no conversion.
                outputStream.Write(val.getBinaryValue());
                outputStream.Close();
            } catch (FileNotFoundException e) {
                error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                error("Failed to write to file " + path, e, ERROR_IO);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:append-text()</c> function
    /// </summary>
    
    public class FileAppendText : SystemFunction {
        /// <summary>
        /// Writes the content in the requested encoding, UTF-8 by default, at the end of the file,
        /// with no line separator added.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            String content = arguments[1].head().getStringValue();
            String encoding = "UTF-8";
            if (arguments.Length > 2) {
                encoding = arguments[2].head().getStringValue();
            }
            // Declared outside the try so the IOException handler can report the resolved absolute
            // path.
            File file = null;
            try {
                file = toFile(path);
                if (file.isDirectory()) {
                    error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                }
                Stream fos = makeFileAppendOutputStream(file);
                TextWriter writer = newOutputStreamWriter(fos, encoding);
                writer.Write(content);
                writer.Close();
            } catch (UnsupportedEncodingException) {
                error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            } catch (FileNotFoundException e) {
                error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                error("Failed to write to file " + file.getAbsolutePath(), e, ERROR_IO);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:append-text-lines()</c> function
    /// </summary>
    
    public class FileAppendTextLines : SystemFunction {
        /// <summary>
        /// Works like append-text, but writes a sequence of lines.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            String encoding = "UTF-8";
            if (arguments.Length > 2) {
                encoding = arguments[2].head().getStringValue();
            }
            try {
                File file = toFile(path);
                if (file.isDirectory()) {
                    error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                }
                FileStream fos = makeFileAppendOutputStream(file);
                TextWriter writer = newOutputStreamWriter(fos, encoding);
                SequenceIterator lines = arguments[1].iterate();
                Item line;
                // Every line, the last one included, is followed by NEWLINE. Appending a and b
                // where the separator is \n adds a\nb\n. An empty sequence still opens the file
                // and writes nothing.
                while ((line = lines.next()) != null) {
                    writer.Write(line.getStringValue());
                    writer.Write(NEWLINE);
                }
                writer.Close();
            } catch (UnsupportedEncodingException) {
                error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            } catch (FileNotFoundException e) {
                error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                error("Failed to write to file " + path, e, ERROR_IO);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Serialize the sequence to a file, or append to file.
    /// </summary>
    /// <param name="context">The context</param>
    /// <param name="path">The destination file (or directory)</param>
    /// <param name="append">set to true if in append mode</param>
    /// <param name="contents">The material to be serialized</param>
    /// <param name="properties">The output properties to be used for serialization</param>
    
    private static void serialize(XPathContext context, String path, bool append, Sequence contents,
                                        SerializationProperties properties)
     {
        // Resolves the path, opens a stream that either appends or truncates, then drives a
        // serializer Receiver built from the given properties. The receiver sees open,
        // startDocument, one append per item, endDocument and close, in that order. The stream is
        // closed only after the receiver closes, so all serialized output is written before the
        // file is released.
        SerializerFactory sf = context.getConfiguration().getSerializerFactory();
        PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
        pipe.setXPathContext(context);
        File file = toFile(path);
        if (file.isDirectory()) {
            error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
        }
        Stream outputStream = null;
        try {
            if (append) {
                outputStream = makeFileAppendOutputStream(file);
            } else {
                // FileMode.Create makes a new file or truncates an existing one to zero length.
                outputStream = new FileStream(file.getPath(), FileMode.Create);
            }
        } catch (FileNotFoundException fnf) {
            error("Failed to write to file " + path, fnf, ERROR_UNKNOWN_ENCODING);
        }
        
        Result result = new StreamResult(outputStream);
        Receiver r = sf.getReceiver(result, properties, pipe);
        r.open();
        r.startDocument(0);
        SequenceIterator iter = contents.iterate();
        Item it;
        while ((it = iter.next()) != null) {
            // Each item, whether a node or an atomic value, is passed whole; the serialization
            // properties decide how it is rendered.
            r.append(it);
        }
        r.endDocument();
        r.close();
        // A failure while closing the stream is ignored and does not change the result.
        try {
            if (outputStream != null) {
                outputStream.Close();
            }
        } catch (IOException) {
        }
    }

    /// <summary>
    /// Implement the <c>file:children()</c> function
    /// </summary>
    
    public class FileChildren : SystemFunction {
        /// <summary>
        /// Each entry is reported by absolute path, with a trailing separator on directories, for
        /// example /d/sub/ and /d/a.txt. An empty directory gives the empty sequence.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            IList<StringValue> childNames = new List<StringValue>();
            String path = arguments[0].head().getStringValue();
            File dir = toExistingDirectory(path);
            // toExistingDirectory only checks existence, so a plain file is rejected here with
            // no-dir.
            if (!dir.isDirectory()) {
                error("File " + path + " is not a directory", ERROR_PATH_NOT_DIRECTORY);
            }
            File[] children = dir.listFiles();
            foreach (File child in children) {
                childNames.Add(new StringValue(child.getAbsolutePath() + (child.isDirectory() ? File.separator : "")));
            }
            return SequenceExtent.makeSequenceExtent(childNames);
        }
    }

    /// <summary>
    /// Implement the <c>file:copy()</c> function
    /// </summary>
    
    public class FileCopy : SystemFunction {
        /// <summary>
        /// There are four cases. A source directory copied to an existing directory goes inside it
        /// under its own name. A source directory copied to a new path creates that path and fills
        /// it. A source directory copied onto an existing file fails with exists. A source file
        /// copied to an existing directory goes inside it under its own name; otherwise it is
        /// written to the destination path, overwriting any file already there.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments){
            File sourceFile = toExistingFile(arguments[0].head().getStringValue());
            File destFile = toFile(arguments[1].head().getStringValue());
            if (sourceFile.exists() && sourceFile.isDirectory()) {
                if (destFile.exists()) {
                    if (destFile.isDirectory()) {
                        // Copying /a/src to an existing /b targets /b/src, which copyDirectory
                        // then fills, merging with any content already there.
                        destFile = new File(destFile, sourceFile.getName());
                        destFile.mkdir();
                        copyDirectory(sourceFile, destFile);
                    } else {
                        error("Source is a directory but target is a file", ERROR_PATH_EXISTS);
                    }
                } else {
                    destFile.mkdir();
                    copyDirectory(sourceFile, destFile);
                }
            } else {
                if (destFile.exists()) {
                    if (destFile.isDirectory()) {
                        destFile = new File(destFile, sourceFile.getName());
                        copyFile(sourceFile, destFile);
                    } else {
                        copyFile(sourceFile, destFile);
                    }
                } else {
                    copyFile(sourceFile, destFile);
                }
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:create-dir()</c> function
    /// </summary>
    
    public class FileCreateDir : SystemFunction {
        /// <summary>
        /// An existing directory is accepted silently, so repeated calls succeed. mkdirs creates
        /// every missing ancestor, for example /x/y/z when only /x exists. If it reports failure,
        /// the error code raised is exists.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            File file = toFile(path);
            if (file.exists()) {
                if (!file.isDirectory()) {
                    error("Path " + path + " already exists and is not a directory", ERROR_PATH_EXISTS);
                }
            } else {
                if (!file.mkdirs()) {
                    error("Failed to create directory " + path, ERROR_PATH_EXISTS);
                }
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:create-temp-dir()</c> function
    /// </summary>
    public class FileCreateTempDir : SystemFunction {
        /// <summary>
        /// A temporary file is created only to obtain a fresh unique name. Its canonical path is
        /// recorded, the file is deleted, and a directory is created at that same path. The result
        /// is the directory's canonical path, and the directory is registered for deletion on exit
        /// when the configuration asks for it.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            try {
                string prefix = arguments[0].head().getStringValue();
                string suffix = arguments[1].head().getStringValue();
                File tmp;
                if (arguments.Length == 2) {
                    tmp = File.createTempFile(prefix, suffix);
                } else {
                    string parentPath = arguments[2].head().getStringValue();
                    tmp = File.createTempFile(prefix, suffix, toFile(parentPath));
                }
                string tmpPath = tmp.getCanonicalPath();
                tmp.delete();
                File tmpDir = new File(tmpPath);
                tmpDir.mkdirs();
                deleteTempFile(context, tmpDir);
                return new StringValue(tmpDir.getCanonicalPath());
            } catch (IOException err) {
                // handleIOError always throws, so the return below is not reached from this path.
                handleIOError(err);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:create-temp-file()</c> function.
    /// </summary>
    
    public class FileCreateTempFile : SystemFunction {
        /// <summary>
        /// The file made by createTempFile stays in place and its canonical path is returned. It is
        /// removed on exit only if the configuration feature asks for it.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            try {
                string prefix = arguments[0].head().getStringValue();
                string suffix = arguments[1].head().getStringValue();
                File tmp;
                if (arguments.Length == 2) {
                    tmp = File.createTempFile(prefix, suffix);
                } else {
                    string parentPath = arguments[2].head().getStringValue();
                    tmp = File.createTempFile(prefix, suffix, toFile(parentPath));
                }
                deleteTempFile(context, tmp);
                return new StringValue(tmp.getCanonicalPath());
            } catch (IOException err) {
                handleIOError(err);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:current-dir()</c> function
    /// </summary>
    
    public class FileCurrentDir : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // toFile(".") resolves against expath.base.directory when that property is set, so in
            // that case the result follows the property rather than the process directory. A
            // trailing separator is added when the path is a directory.
            File dir = toFile(".");
            return new StringValue(dir.getAbsolutePath() + (dir.isDirectory() ? File.separator : ""));
        }
    }

    /// <summary>
    /// Implement the <c>file:delete()</c> function.
    /// </summary>
    
    public class FileDelete : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            // A missing path fails with not-found before anything is removed.
            File file = toExistingFile(path);
            bool recursive = false;
            if (arguments.Length == 2) {
                recursive = ((BooleanValue) arguments[1].head()).getBooleanValue();
            }
            if (!recursive) {
                // Without the recursive flag, only files and empty directories can be deleted; a
                // directory with even one entry fails with is-dir.
                if (file.isDirectory() && file.list().Length != 0) {
                    error("Cannot delete non-empty directory " + file.getAbsolutePath(), ERROR_PATH_IS_DIRECTORY);
                }
                if (!file.delete()) {
                    error("Failed to delete file " + file.getAbsolutePath(), ERROR_IO);
                }
            } else {
                try {
                    // deleteRecursive stops at the first failure, and its IOException becomes
                    // io-error naming the path as the caller gave it.
                    deleteRecursive(file);
                } catch (IOException err) {
                    error("Failed to delete " + path, err, ERROR_IO);
                }
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the file:dir-separator() function
    /// </summary>
    
    public class FileDirSeparator : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // The platform's name separator, for example / on Unix-like systems and \ on Windows.
            return new StringValue(File.separator);
        }
    }

    /// <summary>
    /// Implement the <c>file:exists()</c> method.
    /// </summary>
    
    public class FileExists : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // A missing path gives false rather than an error; only a path that toFile cannot
            // handle raises one.
            File file = toFile(arguments[0].head().getStringValue());
            return BooleanValue.get(file.exists());
        }
    }

    /// <summary>
    /// Implement the <c>file:is-dir()</c> function
    /// </summary>
    
    public class FileIsDir : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            File file = toFile(arguments[0].head().getStringValue());
            // The existence test comes first, so a missing path answers false.
            return BooleanValue.get(file.exists() && file.isDirectory());
        }
    }

    /// <summary>
    /// Implement the <c>file:is-file()</c> function
    /// </summary>
    
    public class FileIsFile : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            File file = toFile(arguments[0].head().getStringValue());
            // Like is-dir, a missing path answers false and raises no error.
            return BooleanValue.get(file.exists() && file.isFile());
        }
    }

    /// <summary>
    /// Implement the <c>file:last-modified()</c> function
    /// </summary>
    
    public class FileLastModified : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            File file = toExistingFile(arguments[0].head().getStringValue());
            // The millisecond count becomes a dayTimeDuration added to DateTimeValue.EPOCH; for
            // example, 1500 ms gives a dateTime 1.5 seconds after EPOCH.
            long millis = file.lastModified();
            return DateTimeValue.EPOCH.add(DayTimeDurationValue.fromMilliseconds(millis));
        }
    }

    /// <summary>
    /// Implement the <c>file:line-separator()</c> function.
    /// </summary>
    
    public class FileLineSeparator : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // NEWLINE is read from the line.separator property once, when the class is
            // initialised.
            return new StringValue(NEWLINE);
        }
    }

    /// <summary>
    /// Implement the <c>file:list()</c> function.
    /// </summary>
    
    public class FileList : SystemFunction {
        /// <summary>
        /// Listing starts at the given directory with an empty prefix, so the results are paths
        /// relative to it. The recursion flag defaults to false, and the filter defaults to one
        /// that accepts every name. A third argument is compiled into a glob filter by
        /// URIQueryParameters.makeGlobFilter.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String dirPath = arguments[0].head().getStringValue();
            File dir = toExistingDirectory(dirPath);
            // A plain file gets past toExistingDirectory, so it is rejected here with no-dir.
            if (!dir.isDirectory()) {
                error("File " + dirPath + " is not a directory", ERROR_PATH_NOT_DIRECTORY);
            }
            bool recurse = false;
            if (arguments.Length > 1) {
                recurse = ((BooleanValue) arguments[1].head()).getBooleanValue();
            }
            IList<StringValue> result = new List<StringValue>();
            FilenameFilter filter;
            if (arguments.Length > 2) {
                filter = URIQueryParameters.makeGlobFilter(arguments[2].head().getStringValue());
            } else {
                filter = new InnerFileNameFilter();
            }
            gatherDirectoryContents(dir, "", recurse, filter, result);
            return SequenceExtent.makeSequenceExtent(result);
        }

        /// <summary>
        /// Adds the current directory's matching entries first, then descends into its
        /// subdirectories, so a directory's own entries come before those of its children. Names
        /// are built from prefix: at the top level, child a.xml is listed as a.xml, and inside sub
        /// it becomes sub/a.xml on a system whose separator is /. Directory names get a trailing
        /// separator.
        /// </summary>
        private static void gatherDirectoryContents(File dir, string prefix, bool recurse,
                                                    FilenameFilter filter, IList<StringValue> result) {
            // Kept so directory names can be tested against the pattern separately below.
            URIQueryParameters.RegexFilter regexFilter = filter is URIQueryParameters.RegexFilter ?
                                                             (URIQueryParameters.RegexFilter)filter : null;
            File[] files = dir.listFiles(filter);
            foreach (File child in files) {
                // Files returned by the filtered listing are always added. A directory is added
                // only when there is no RegexFilter or when the RegexFilter matches its name.
                if (regexFilter == null || !child.isDirectory() || regexFilter.matches(child.getName())) {
                    string name = prefix.Length == 0 ? child.getName() : prefix + File.separator + child.getName();
                    if (child.isDirectory()) {
                        name += File.separator;
                    }
                    result.Add(new StringValue(name));
                }
            }
            if (recurse) {
                // Recursion uses the unfiltered listing, so subdirectories whose names fail the
                // pattern are still searched; only their own names are left out.
                File[] children = dir.listFiles();
                foreach (File child in children) {
                    if (child.isDirectory()) {
                        string name = prefix.Length == 0 ? child.getName() : prefix + File.separator + child.getName();
                        gatherDirectoryContents(child, name, recurse, filter, result);
                    }
                }
            }
        }
        /// <summary>
        /// Accepts every entry, so list with one or two arguments includes all files and
        /// directories.
        /// </summary>
        private class InnerFileNameFilter : FilenameFilter
        {
            #region Implementation of FilenameFilter

            public bool accept(File dir, String name)
            {
                return true;
            }

            #endregion
        }
    }

    /// <summary>
    /// Implement the <c>file:move()</c> function.
    /// </summary>
    
    public class FileMove : SystemFunction {
        /// <summary>
        /// A source directory moved to an existing directory is renamed into it under its own name.
        /// Moving a directory to a path that does not exist creates that path with mkdirs, renames
        /// each child into it, and then deletes the emptied source. If one child's rename fails,
        /// the call raises io-error, and the children already moved stay at the destination.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            File sourceFile = toExistingFile(arguments[0].head().getStringValue());
            File destFile = toFile(arguments[1].head().getStringValue());
            if (sourceFile.isDirectory()) {
                if (destFile.exists()) {
                    if (destFile.isDirectory()) {
                        sourceFile.renameTo(new File(destFile, sourceFile.getName()));
                    } else {
                        error("Target of directory move exists and is not a directory", ERROR_PATH_EXISTS);
                    }
                } else {
                    destFile.mkdirs();
                    foreach (File child in sourceFile.listFiles()) {
                        if (!child.renameTo(new File(destFile, child.getName()))) {
                            error("Moving " + child + " to " + destFile + " failed", ERROR_IO);
                        }
                    }
                    if (!sourceFile.delete()) {
                        error("Failed to remove directory " + sourceFile + " after move", ERROR_IO);
                    }
                }
            } else {
                // When the source is a file and the destination is an existing directory, the file
                // moves inside it under the same name: /a/x.txt moved to /b becomes /b/x.txt.
                if (destFile.isDirectory()) {
                    destFile = new File(destFile, sourceFile.getName());
                }
                // for Windows behaviour
                if (destFile.exists()) {
                    // An existing target file is removed first so that renameTo can take its name.
                    destFile.delete();
                }
                if (!sourceFile.renameTo(destFile)) {

                    // This failure carries no file: error code.
                    throw new XPathException("Moving " + sourceFile + " to " + destFile + " failed ");
                }
            }
            return EmptySequence.getInstance();
        }

    }

    /// <summary>
    /// Implement the <c>file:name()</c> function.
    /// </summary>
    
    public class FileName : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            // / and the empty string have no last segment, so they give the empty string. Any
            // other path is resolved by toFile and its last segment returned; for example,
            // /a/b/c.txt gives c.txt.
            if (path.Equals("/") || path.Equals("")) {
                return StringValue.EMPTY_STRING;
            }
            return new StringValue(toFile(path).getName());
        }
    }

    /// <summary>
    /// Implement the <c>file:parent()</c> function.
    /// </summary>
    
    public class FileParent : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            // / has no parent and gives the empty sequence. For any other path, the parent of the
            // resolved path is made canonical and given a trailing separator: /a/b/c.txt gives
            // /a/b/.
            if (path.Equals("/")) {
                return EmptySequence.getInstance();
            }
            File file = toFile(path);
            try {
                File parent = new File(file.getParent());
                return new StringValue(parent.getCanonicalPath() + File.separator);
            } catch (IOException err) {
                handleIOError(err);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the file:path-separator() function
    /// </summary>
    
    public class FilePathSeparator : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // Path.PathSeparator separates the entries of a path list: ':' on Unix-like systems
            // and ';' on Windows.
            return new StringValue(Path.PathSeparator.ToString());
        }
    }

    /// <summary>
    /// Implement the <c>file:path-to-native()</c> function.
    /// </summary>
    
    public class FilePathToNative : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            string path = arguments[0].head().getStringValue();
            File file = null;

            // A string starting with file:/ is first tried as a URI. A well-formed URI whose file
            // is missing raises not-found, while a malformed one falls through to toExistingFile
            // with the raw string.
            if (path.StartsWith("file:/")) {
                try {
                    file = new File(new Uri(path, UriKind.RelativeOrAbsolute));
                    if (!file.exists()) {
                        error("No file exists at " + path, ERROR_PATH_NOT_EXIST);
                    }
                } catch (UriFormatException) {
                }
            }
            if (file == null) {
                file = toExistingFile(path);
            }

            try {
                // The canonical path is the native form, with . and .. resolved and the platform
                // separator used.
                return new StringValue(file.getCanonicalPath());
            } catch (IOException err) {
                handleIOError(err);
            }
            return null;
        }
    }

    /// <summary>
    /// Implement the <c>file:path-to-uri()</c> function.
    /// </summary>
    
    public class FilePathToUri : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            Uri uri;
            // On a system whose separator is a backslash, UNC-style paths starting with two
            // slashes or two backslashes skip toFile and are converted by toPath().toUri(). Every
            // other path is resolved by toFile, converted, and normalised by UriUtils.Normalize.
            if (File.separator.Equals(@"\")) {
                if (path.StartsWith(@"\\") || path.StartsWith("//")) {
                    uri = new File(path).toPath().toUri();
                } else {
                    uri = UriUtils.Normalize(toFile(path).toURI());
                }
            } else {
                uri = UriUtils.Normalize(toFile(path).toURI());
            }
            return new AnyURIValue(escapeCS(uri.ToString()));

        }
        private static String escapeCS(String s) {
            // Percent-escapes characters not allowed in a URI, such as a space becoming %20, while
            // reserved characters like / and : stay as they are.
            return Uri.EscapeUriString(s);
        }
    }

    /// <summary>
    /// Implement the <c>file:read-binary()</c> function
    /// </summary>
    
    public class FileReadBinary : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            File file = checkReadSource(path);

            // The offset defaults to 0 and the length to the file size minus the offset, so for a
            // 10-byte file, read-binary(p, 4) reads bytes 4 to 9.
            long offset = 0;
            if (arguments.Length > 1) {
                offset = ((NumericValue) arguments[1].head()).longValue();
            }

            long length = file.length() - offset;
            if (arguments.Length > 2) {
                length = ((NumericValue) arguments[2].head()).longValue();
            }
            return readBinary(file, path, offset, length);
        }

        /// <summary>
        /// Checks come before reading: the offset and length must not be negative, and their sum
        /// must not pass the end of the file. For a 10-byte file, offset 8 with length 4 sums to 12
        /// and fails with out-of-range.
        /// </summary>
        private static Base64BinaryValue readBinary(File file, string path, long offset, long length) {
            try {
                long totalLength = file.length();
                if (offset < 0) {
                    error("Negative offset in binary read:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                }
                if (length < 0) {
                    error("Negative length in binary read:" + length, ERROR_INDEX_OUT_OF_BOUNDS);
                }
                if (offset + length > totalLength) {
                    error("Length exceeds file length in binary read:" + (offset + length), ERROR_INDEX_OUT_OF_BOUNDS);
                }
                byte[] contents = new byte[(int) length];

                FileStream fis = System.IO.File.OpenRead(file.getPath());
                if (offset > 0) {
                    // The stream starts at position 0, so seeking from the current position lands
                    // on the offset. Seek returns that new position, which is compared with the
                    // requested offset.
                    long skipped = fis.Seek(offset, SeekOrigin.Current);
                    if (skipped != offset) {
                        error("Error skipping content at start of binary: " +
                              skipped + " bytes skipped, but requested " + offset, ERROR_IO);
                    }
                }
                // A short read closes the stream and raises io-error.
                if (fis.Read(contents, 0, (int) length) != contents.Length) {
                    fis.Close();
                    error("Number of bytes read does not match file length", ERROR_IO);
                }
                fis.Close();
                return new Base64BinaryValue(contents);
            } catch (IOException err) {
                error("Failed to read file " + path, err, ERROR_IO);
            }
            return null;
        }
    }

    /// <summary>
    /// Implement the <c>file:read-text()</c> function.
    /// </summary>
    
    public class FileReadText : SystemFunction {
        /// <summary>
        /// The whole file is read through UnparsedTextFunction.readFile using the configuration's
        /// valid-character checker. The reader is closed on success and on both failure paths.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            File file = checkReadSource(path);
            String encoding = "UTF-8";
            if (arguments.Length > 1) {
                encoding = arguments[1].head().getStringValue();
            }
            TextReader reader = getInputStreamReader(file, encoding);
            try {
                String content = UnparsedTextFunction.readFile(
                        context.getConfiguration().getValidCharacterChecker(), reader).ToString();
                reader.Close();
                return new StringValue(content);
            } catch (XPathException e) {
                try {
                    // If closing also fails, the close error is raised instead, with the original
                    // failure as its cause.
                    reader.Close();
                } catch (IOException) {
                    error("Failed to close file " + file.getAbsolutePath(), e, ERROR_IO);
                }

                // The XPathException's message is kept, but its error code is replaced by
                // io-error.
                error(e.Message, ERROR_IO);
            } catch (IOException err) {
                try {
                    reader.Close();
                } catch (IOException) {
                    error("Failed to close file " + file.getAbsolutePath(), err, ERROR_IO);
                }
                error("Failed to read file " + path, err, ERROR_IO);
            }
            return null;
        }
    }

    /// <summary>
    /// Implement the <c>file:read-text-lines()</c> function.
    /// </summary>
    
    public class FileReadTextLines : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            // The existence and directory checks and the opening of the reader happen now; the
            // lines themselves are read on demand as the LazySequence is consumed.
            File file = checkReadSource(path);
            string encoding = "UTF-8";
            if (arguments.Length > 1) {
                encoding = arguments[1].head().getStringValue();
            }
            return new LazySequence(new TextFileLinesIterator(file, encoding));
        }
    }

    /// <summary>
    /// Implement the <c>file:resolve-path()</c> function.
    /// </summary>
    
    public class FileResolvePath : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // The path does not need to exist. A trailing separator is added only when the path is
            // an existing directory.
            File file = toFile(arguments[0].head().getStringValue());
            return new StringValue(file.getAbsolutePath() + (file.isDirectory() ? File.separator : ""));
        }
    }

    /// <summary>
    /// Implement the <c>file:size()</c> function.
    /// </summary>
    
    public class FileSize : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            File file = toExistingFile(arguments[0].head().getStringValue());
            // A directory reports 0, whatever length the file system gives for it.
            return new Int64Value(file.isDirectory() ? 0 : file.length());
        }
    }

    /// <summary>
    /// Implement the <c>file:temp-dir()</c> function.
    /// </summary>
    
    public class FileTempDir : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // The value comes from the java.io.tmpdir property as supplied by
            // Saxon.Ejava.lang.System.
            return new StringValue(Saxon.Ejava.lang.System.getProperty("java.io.tmpdir"));
        }
    }

    /// <summary>
    /// Implement the <c>file:write()</c> function.
    /// </summary>
    
    public class FileWrite : SystemFunction {
        /// <summary>
        /// Serializes with append set to false, replacing any existing file. Without an options
        /// element, the configuration's default serialization properties apply, unlike
        /// file:append's fixed method=xml.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            Sequence content = arguments[1];
            SerializationProperties params0;
            if (arguments.Length > 2) {
                SerializationParamsHandler sph = new SerializationParamsHandler();
                sph.setSerializationParams((Hej.om.NodeInfo) arguments[2].head());
                params0 = sph.getSerializationProperties();
            } else {
                params0 = context.getConfiguration().obtainDefaultSerializationProperties();
            }
            serialize(context, path, false, content, params0);
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:write-binary()</c> function.
    /// </summary>
    
    public class FileWriteBinary : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            String path = arguments[0].head().getStringValue();
            // checkWriteDestination rejects a directory or a missing parent before any bytes are
            // written.
            File file = checkWriteDestination(path);
            byte[] data = ((Base64BinaryValue) arguments[1].head()).getBinaryValue();
            if (arguments.Length == 2) {
                // Write full contents
                try {
                    // The two-argument form replaces the whole file, creating it or truncating it
                    // first.
                    FileStream fos = new FileStream(file.getPath(), FileMode.Create);
                    fos.Write(data);
                    fos.Close();
                } catch (IOException ioe) {
                    error("Failed to write to file " + path, ioe, ERROR_IO);
                }
            } else {
                // write binary with offset
                try {
                    long offset = ((NumericValue) arguments[2].head()).longValue();
                    if (offset < 0) {
                        error("Negative offset in binary write:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                    }
                    long chunkLength = data.Length;

                    byte[] contents;
                    // The existing file is read whenever it exists.
                    // The data is then spliced into a copy of the old contents, and the whole file
                    // is rewritten.
                    if (file.exists()) {
                        // Example: for an existing 10-byte file, offset 8 and 4 bytes of data, the
                        // buffer is 12 bytes. The old 10 bytes are read into it, then bytes 8 to
                        // 11 are overwritten, so the file grows by 2. Offset 10 appends at the
                        // end, and offset 11 fails with out-of-range.
                        long totalLength = file.length();
                        if (offset > totalLength) {
                            error("Offset exceeds file length in binary write:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                        }
                        contents = new byte[Math.Max((int) totalLength, (int) offset + (int) chunkLength)];
                        FileStream fis = System.IO.File.OpenRead(file.getPath());
                        if (fis.Read(contents) != totalLength) {
                            fis.Close();
                            error("Number of bytes read does not match file length", ERROR_IO);
                        }
                        fis.Close();
                    } else {
                        // This branch is reached when the file is absent.
                        // Nothing is read from disk, so the result is offset zero bytes followed
                        // by the data. For example, offset 3 with 2 bytes gives a 5-byte file.
                        contents = new byte[(int) offset + (int) chunkLength];
                    }
                    // Places the new data into the buffer at the offset, after any old content has
                    // been loaded.
                    Saxon.Ejava.lang.System.arraycopy(data, 0, contents, (int) offset, (int) chunkLength);
                    // The whole buffer is written back, replacing the file.
                    FileStream fos = new FileStream(file.getPath(), FileMode.Create);
                    fos.Write(contents);
                    fos.Close();
                } catch (IOException ioe) {
                    error("Failed to write to file " + path, ioe, ERROR_IO);
                }
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:write-text()</c> function.
    /// </summary>
    
    public class FileWriteText : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // The destination is truncated or created, then the content is written in the
            // requested encoding, UTF-8 by default, with nothing added after it.
            File file = checkWriteDestination(arguments[0].head().getStringValue());
            String content = arguments[1].head().getStringValue();
            String encoding = "UTF-8";
            if (arguments.Length > 2) {
                encoding = arguments[2].head().getStringValue();
            }
            try {
                FileStream fos = new FileStream(file.getPath(), FileMode.Create);
                
                TextWriter writer = newOutputStreamWriter(fos, encoding);
                writer.Write(content);
                writer.Close();
            } catch (UnsupportedEncodingException) {
                error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            } catch (FileNotFoundException e) {
                error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                error("Failed to write to file " + file.getAbsolutePath(), e, ERROR_IO);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Implement the <c>file:write-text-lines()</c> function.
    /// </summary>
    
    public class FileWriteTextLines : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            // Uses the same line format as append-text-lines, with each line followed by NEWLINE,
            // but the file is truncated first; an empty sequence leaves an empty file.
            File file = checkWriteDestination(arguments[0].head().getStringValue());
            SequenceIterator lines = arguments[1].iterate();
            String encoding = "UTF-8";
            if (arguments.Length > 2) {
                encoding = arguments[2].head().getStringValue();
            }
            try {
                FileStream fos = new FileStream(file.getPath(), FileMode.Create);
                TextWriter writer = newOutputStreamWriter(fos, encoding);
                Item line;
                while ((line = lines.next()) != null) {
                    writer.Write(line.getStringValue());
                    writer.Write(NEWLINE);
                }
                writer.Close();
            } catch (UnsupportedEncodingException) {
                error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            } catch (FileNotFoundException e) {
                error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                error("Failed to write to file " + file.getAbsolutePath(), e, ERROR_IO);
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Shared by both text-lines writers and by file:line-separator, so they all use the same
    /// platform line separator.
    /// </summary>
    public static readonly string NEWLINE = Saxon.Ejava.lang.System.getProperty("line.separator");

    /// <summary>
    /// Get the parent directory of a directory
    /// </summary>
    /// <param name="path">the path of a file in the directory</param>
    /// <returns>the parent, as a string</returns>
    
    public static string _parent(string path) {
        // FileBaseDir calls this with the static base URI, which may be a file: URI that toFile
        // turns into a local path. / has no parent and gives null. An IOException while
        // canonicalising also gives null, which the caller turns into the empty sequence.
        if (path.Equals("/")) {
            return null;
        }
        File f = toFile(path);
        try {
            File parent = new File(f.getParent());
            return parent.getCanonicalPath() + File.separator;
        } catch (IOException) {
        }
        return null;
    }
}

}
