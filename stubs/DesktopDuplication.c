/*
 * Stand-in for the virtual-screen renderer, DX\DesktopDuplication.exe, which draws the desktop
 * in the headset and is not on these machines. At start it asks the program for the screen
 * shape ("4:2" to 127.0.0.1:4162) and prints the reply, then prints each message it gets on
 * 127.0.0.1:4161 and ends on "3:0". When DESKTOP_DUPLICATION_LOG names a file, the same lines
 * are appended there.
 */
#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static void print(const char *line)
{
    const char *log = getenv("DESKTOP_DUPLICATION_LOG");
    FILE *file = log ? fopen(log, "a") : NULL;
    printf("%s\n", line);
    fflush(stdout);
    if (file) {
        fprintf(file, "%s\n", line);
        fclose(file);
    }
}

int main(void)
{
    struct sockaddr_in address = {.sin_family = AF_INET, .sin_port = htons(4161)};
    char message[1024];
    int s = socket(AF_INET, SOCK_DGRAM, 0);

    address.sin_addr.s_addr = inet_addr("127.0.0.1");
    if (bind(s, (struct sockaddr *)&address, sizeof address) < 0) {
        perror("bind 4161");
        return 1;
    }
    address.sin_port = htons(4162);
    sendto(s, "4:2", 3, 0, (struct sockaddr *)&address, sizeof address);

    for (;;) {
        ssize_t n = recv(s, message, sizeof message - 1, 0);
        if (n < 0)
            return 1;
        message[n] = 0;
        if (!strcmp(message, "3:0"))
            close(s); /* the port is free once "3:0" is printed */
        print(message);
        if (!strcmp(message, "3:0"))
            return 0;
    }
}
