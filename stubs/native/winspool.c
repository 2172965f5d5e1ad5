/*
 * Stands in for winspool.drv, the Windows print spooler, for ESCPOS.Printer.POSPrinter's raw
 * printing under Mono (dllmap winspool.drv -> libwinspool.so). It has the ANSI entry points the
 * program calls: OpenPrinterA, StartDocPrinterA, StartPagePrinter, WritePrinter,
 * EndPagePrinter, EndDocPrinter, ClosePrinter. The bytes of one document are kept and handed
 * to CUPS at EndDocPrinter as one raw job (`lp -d <printer> -o raw`); OpenPrinterA fails for a
 * printer CUPS does not know (`lpstat -p <printer>`).
 */
#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct
{
    char *pDocName;
    char *pOutputFile;
    char *pDatatype;
} DOC_INFO_1;

typedef struct
{
    char *name;
    char *doc;
    unsigned char *data;
    size_t len;
} PRINTER;

/* Runs argv with data on its standard input (its output discarded); 1 if it exits 0. */
static int run(char *const argv[], const unsigned char *data, size_t len)
{
    int fd[2];
    if (pipe(fd) != 0)
        return 0;
    pid_t pid = fork();
    if (pid < 0)
    {
        close(fd[0]);
        close(fd[1]);
        return 0;
    }
    if (pid == 0)
    {
        int devnull = open("/dev/null", O_WRONLY);
        dup2(fd[0], 0);
        dup2(devnull, 1);
        close(fd[0]);
        close(fd[1]);
        execvp(argv[0], argv);
        _exit(127);
    }
    close(fd[0]);
    size_t done = 0;
    while (done < len)
    {
        ssize_t n = write(fd[1], data + done, len - done);
        if (n <= 0)
            break;
        done += n;
    }
    close(fd[1]);
    int status;
    if (waitpid(pid, &status, 0) < 0)
        return 0;
    return done == len && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int OpenPrinterA(const char *name, PRINTER **handle, void *defaults)
{
    *handle = NULL;
    if (name == NULL || name[0] == '\0')
        return 0;
    char *argv[] = { "lpstat", "-p", (char *)name, NULL };
    if (!run(argv, NULL, 0))
        return 0;
    PRINTER *p = calloc(1, sizeof(PRINTER));
    p->name = strdup(name);
    *handle = p;
    return 1;
}

int StartDocPrinterA(PRINTER *p, int level, DOC_INFO_1 *info)
{
    if (p == NULL || level != 1)
        return 0;
    free(p->doc);
    p->doc = strdup(info != NULL && info->pDocName != NULL ? info->pDocName : "RAW");
    p->len = 0;
    return 1;
}

int StartPagePrinter(PRINTER *p)
{
    return p != NULL;
}

int WritePrinter(PRINTER *p, const void *buf, int count, int *written)
{
    *written = 0;
    if (p == NULL || p->doc == NULL || count < 0)
        return 0;
    unsigned char *data = realloc(p->data, p->len + count);
    if (data == NULL)
        return 0;
    memcpy(data + p->len, buf, count);
    p->data = data;
    p->len += count;
    *written = count;
    return 1;
}

int EndPagePrinter(PRINTER *p)
{
    return p != NULL;
}

int EndDocPrinter(PRINTER *p)
{
    if (p == NULL || p->doc == NULL)
        return 0;
    char *argv[] = { "lp", "-d", p->name, "-o", "raw", "-t", p->doc, NULL };
    int ok = run(argv, p->data, p->len);
    free(p->doc);
    p->doc = NULL;
    p->len = 0;
    return ok;
}

int ClosePrinter(PRINTER *p)
{
    if (p == NULL)
        return 0;
    free(p->name);
    free(p->doc);
    free(p->data);
    free(p);
    return 1;
}
